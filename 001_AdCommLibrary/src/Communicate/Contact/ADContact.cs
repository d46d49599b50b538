/*
 * Reads, adds and deletes contacts on an Android device through sockets that SocketFactory
 * provides for its serial number. Query receives contacts one JSON object at a time through
 * CoreAndroidSocket.CirculReceiveBytes and fills missing name and company fields with empty
 * values. It then opens a second socket, fetches a thumbnail for each contact flagged as having an
 * image and stores the bytes on that contact. Import and Delete send one command per contact and
 * combine the replies into a single result string. The query, image and import sockets live in
 * fields so StopQuery can close them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AdCommLibrary.AndroidSocket;
using AdCommLibrary.AndroidSocket.MutilConnect;
using System.Net.Sockets;
using AdCommLibrary.Enum;
using Newtonsoft.Json;
using AdCommLibrary.Model;
using ToolsHelper.SysLog;


namespace AdCommLibrary.Communicate.Contact
{
    /// <summary>
    /// Android connection management class
    /// </summary>
    public class ADContact : BaseCommunicate
    {
        /// <summary>
        /// Contacts Query Socket
        /// </summary>
        private Socket socketQuery;
        /// <summary>
        /// Socket for the thumbnail pass of Query. It is separate from socketQuery, which is
        /// already closed when that pass starts.
        /// </summary>
        private Socket socketQueryImg;


        /// <summary>
        /// Contacts import Socket
        /// </summary>
        private Socket socketImport;


        /// <summary>
        /// Android connection management class
        /// </summary>
        /// <param name="serialNumber"></param>
        public ADContact(string serialNumber)
            : base(serialNumber) { }


        public override T Query<T>()
        {
            #region Code

            // Without a serial number no socket can be requested, so the default of T is returned.
            if (String.IsNullOrEmpty(SerialNumber))
                return default(T);


            List<ContactModel> contactLst = null;
            try
            {
                socketQuery = SocketFactory.getInstence().GetSocket(SerialNumber);
                //Set the command parameters
                string exchangeJson = CreateNoParamsJsonCommand(CommunicateCategory.CONTACT, EnumOperate.QUERY);
                //Instantiation CoreSocket (Core socket communications class)
                CoreAndroidSocket coreSocket = new CoreAndroidSocket();
                // The list is created before the receive loop so the callback can append to it. If
                // the loop throws, the contacts received so far are still returned.
                contactLst = new List<ContactModel>();
                // The callback runs once for each received data block, and each block is expected
                // to hold one serialized ContactModel. A null block, or one that deserializes to
                // null, is ignored.
                coreSocket.CirculReceiveBytes(exchangeJson, socketQuery, (data) =>
                {
                    if (data != null)
                    {
                        ContactModel model = JsonConvert.DeserializeObject<ContactModel>(Encoding.UTF8.GetString(data));
                        if (model != null)
                        {
                            // Filling empty fields here lets later code use them without null
                            // checks. For example, Import reads displayname.value.
                            CheckIsNullObject(model);
                            contactLst.Add(model);
                        }
                    }
                }, 10000, 2);
            }
            catch (Exception exception)
            {
                LogMessager.WriteInfo("Query calendar exception:" + exception.Message);
            }
            finally
            {
                SocketFactory.getInstence().CloseDisposeSocket(socketQuery,SerialNumber);
            }


            // The image lookup runs only after the list socket is closed, and only for contacts
            // with isImage set. If no contact has it, no second socket is opened.
            if (contactLst != null && contactLst.Count > 0)
            {
                List<ContactModel> hasImgLst = contactLst.FindAll((c) => { return c.isImage == true; });
                if (hasImgLst != null && hasImgLst.Count > 0)
                {
                    QueryContactHeadImage(hasImgLst);
                }
            }

            #endregion


            // T must be exactly List<ContactModel>, because Convert.ChangeType cannot convert a
            // list to any other type and throws InvalidCastException.
            return (T)Convert.ChangeType(contactLst, typeof(T));
        }


        /// <summary>
        /// Replaces each null name, note and company field with a new empty StringValues, and a
        /// null website list with an empty list. Fields that already have a value are left
        /// unchanged.
        /// </summary>
        private void CheckIsNullObject(ContactModel contactItem)
        {
            if (contactItem.displayname == null)
                contactItem.displayname = new StringValues();
            if (contactItem.note == null)
                contactItem.note = new StringValues();
            if (contactItem.structuredname == null)
                contactItem.structuredname = new StringValues();
            if (contactItem.websiteData == null)
                contactItem.websiteData = new List<StringValues>();
            if (contactItem.nickname == null)
                contactItem.nickname = new StringValues();
            if (contactItem.middleName == null)
                contactItem.middleName = new StringValues();
            if (contactItem.namePostfix == null)
                contactItem.namePostfix = new StringValues();
            if (contactItem.namePrefix == null)
                contactItem.namePrefix = new StringValues();
            if (contactItem.firstName == null)
                contactItem.firstName = new StringValues();
            if (contactItem.lastName == null)
                contactItem.lastName = new StringValues();
            if (contactItem.companyJob == null)
                contactItem.companyJob = new StringValues();
            if (contactItem.companyName == null)
                contactItem.companyName = new StringValues();
        }


        public override string Export(string targetPath, object exportObject)
        {
            return "";
        }


        public override string Import(object importObject)
        {
            #region Write the code here
            // A wrong argument type is rejected with 0001 before any socket is opened.
            if (!(importObject is List<ContactModel>))
                return "0001";
            List<ContactModel> contactLst = importObject as List<ContactModel>;
            string execResult = "0000";
            try
            {
                int failedCount = 0;
                // One socket carries the command for every contact. The finally block closes it
                // even when a contact fails to serialize or a call throws.
                socketImport = SocketFactory.getInstence().GetSocket(SerialNumber);


                Dictionary<string, string> paramDic = new Dictionary<string, string>();
                foreach (var item in contactLst)
                {
                    if (IsSkip)
                        break;
                    CheckSuspendThread();


                    // displayname must be non-null here. Contacts that came from Query always have
                    // it, because CheckIsNullObject fills it.
                    OnSingleTransferItemEvent(item.displayname.value);
                    // Cleared before each Add so the fixed key ADDCONTACT never clashes with the
                    // previous contact's entry.
                    paramDic.Clear();
                    // The whole contact object is serialized and sent as a single parameter value.
                    string contactJson = JsonConvert.SerializeObject(item);
                    paramDic.Add("ADDCONTACT", contactJson);
                    //Set the command parameters
                    string exchangeJson = CreateNoParamsJsonCommand(CommunicateCategory.CONTACT, EnumOperate.IMPORT, paramDic);
                    //Query data
                    var quereyCode = GetSocketQueryContent(socketImport, exchangeJson);


                    if (quereyCode != "0000")
                    {
                        OnSingleTransferSuccessEvent(false, 0, 1);
                        failedCount++;
                    }
                    else
                    {
                        OnSingleTransferSuccessEvent(true, 1, 1);
                    }
                }


                // The result starts as 0000 and changes to 0000|FAILED:n only when some replies
                // were not 0000. For example, 3 failures out of 10 give 0000|FAILED:3.
                if (failedCount > 0)
                {
                    execResult = "0000|FAILED:" + failedCount.ToString();
                }
            }
            catch (Exception exception)
            {
                execResult = "0001";
                LogMessager.WriteInfo("Add contact exception:" + exception.Message);
            }
            finally
            {
                SocketFactory.getInstence().CloseDisposeSocket(socketImport,SerialNumber);
            }
            #endregion
            return execResult;
        }


        public override string Delete(object deleteObject)
        {
            #region Code

            // Returns 0001 for a wrong type and 0002 for an empty list, in both cases without
            // contacting the device.
            if (!(deleteObject is List<ContactModel>))
                return "0001";
            List<ContactModel> lstContact = deleteObject as List<ContactModel>;
            if (lstContact == null || lstContact.Count == 0)
                return "0002";

            Socket socket = null;
            string execResult = "0000";
            try
            {
                int failedCount = 0;
                socket = SocketFactory.getInstence().GetSocket(SerialNumber);


                Dictionary<string, string> paramDic = new Dictionary<string, string>();
                // Unlike Import, this loop neither checks IsSkip nor raises per-item events, so it
                // runs through the whole list unless a call throws.
                foreach (var item in lstContact)
                {
                    paramDic.Clear();
                    paramDic.Add("contactID", item.id);


                    //Set the command parameters
                    string exchangeJson = CreateNoParamsJsonCommand(CommunicateCategory.CONTACT, EnumOperate.DELETE, paramDic);
                    //Query data
                    if (GetSocketQueryContent(socket, exchangeJson) != "0000")
                        failedCount++;
                }


                if (failedCount > 0)
                {
                    execResult = "0000|FAILED:" + failedCount.ToString();
                }
            }
            catch (Exception exception)
            {
                execResult = "0001";
                LogMessager.WriteInfo("Delete contact exception:" + exception.Message);
            }
            finally
            {
                SocketFactory.getInstence().CloseDisposeSocket(socket, SerialNumber);
            }


            #endregion
            return execResult;
        }


        /// <summary>
        /// Sends one THUMBNAIL command per contact, carrying its id, and writes any non-empty reply
        /// bytes to contactPhoto, so the caller's models change in place. An exception ends the
        /// pass and is only logged, so later contacts get no photo.
        /// </summary>
        private void QueryContactHeadImage(List<ContactModel> contactList)
        {
            if (string.IsNullOrEmpty(SerialNumber))
                return;


            try
            {
                socketQueryImg = SocketFactory.getInstence().GetSocket(SerialNumber);
                // The command object is built once; only its parameter dictionary is cleared and
                // refilled for each contact.
                CommonOperate commonOperate = new CommonOperate();
                commonOperate.Category = CommunicateCategory.CONTACT.ToString();
                commonOperate.Action = EnumOperate.THUMBNAIL.ToString();
                //Parameters
                commonOperate.Params = new Dictionary<string, string>();
                CoreAndroidSocket socket = new CoreAndroidSocket();
                foreach (ContactModel model in contactList)
                {
                    commonOperate.Params.Clear();
                    commonOperate.Params.Add("contactID", model.id);
                    var resturnBytes = socket.GetBytes(JsonConvert.SerializeObject(commonOperate), socketQueryImg, 2000, 2);
                    // A null or empty reply leaves contactPhoto as it was.
                    if (resturnBytes != null && resturnBytes.Length > 0)
                    {
                        model.contactPhoto = resturnBytes;
                    }
                }
            }
            catch (Exception exception)
            {
                LogMessager.WriteInfo("Query calendar exception:" + exception.Message);
            }
            finally
            {
                SocketFactory.getInstence().CloseDisposeSocket(socketQueryImg, SerialNumber);
            }
        }


        /// <summary>
        /// Closes each of the three sockets that is still held and sets its field to null, so
        /// repeated calls do nothing.
        /// </summary>
        public override void StopQuery()
        {
            if (socketQuery != null)
            {
                SocketFactory.getInstence().CloseDisposeSocket(socketQuery, SerialNumber);
                socketQuery.Dispose();
                socketQuery = null;
            }
            if (socketQueryImg != null)
            {
                SocketFactory.getInstence().CloseDisposeSocket(socketQueryImg, SerialNumber);
                socketQueryImg.Dispose();
                socketQueryImg = null;
            }
            if (socketImport != null)
            {
                SocketFactory.getInstence().CloseDisposeSocket(socketImport, SerialNumber);
                socketImport.Dispose();
                socketImport = null;
            }
        }
    }
}
