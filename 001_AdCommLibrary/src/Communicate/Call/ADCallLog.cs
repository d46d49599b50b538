/*
 * Reads, adds and deletes call-log entries on an Android device identified by its serial number,
 * using sockets obtained from SocketFactory. Each operation gets a socket, sends a JSON command
 * built by CreateNoParamsJsonCommand with the CALLLOG category, reads the reply with
 * GetSocketQueryContent and closes the socket in a finally block. Import and Delete send one
 * command per entry and combine the per-entry reply codes into one result string. The query and
 * import sockets are kept in fields so that StopQuery can close them while an operation holds
 * them.
 */
using AdCommLibrary.AndroidSocket.MutilConnect;
using AdCommLibrary.Enum;
using AdCommLibrary.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using ToolsHelper.SysLog;


namespace AdCommLibrary.Communicate.Call
{
    /// <summary>
    /// Android call log management
    /// </summary>
    public class ADCallLog : BaseCommunicate
    {
        /// <summary>
        /// Call log management class
        /// </summary>
        /// <param name="serialNumber"></param>
        public ADCallLog(string serialNumber)
            : base(serialNumber)
        { }


        //Query the socket
        private Socket socketQuery;
        /// <summary>
        /// Like socketQuery, this is a field so StopQuery can reach it. Delete uses a local socket
        /// instead, so StopQuery cannot close that one.
        /// </summary>
        private Socket socketExport;


        public override T Query<T>()
        {
            // Without a serial number no socket can be requested, so the method returns the
            // default of T, which is null for a list type.
            if (string.IsNullOrEmpty(SerialNumber))
                return default(T);


            List<CallModel> callLst = null;
            try
            {
                socketQuery = SocketFactory.getInstence().GetSocket(SerialNumber);
                //Set the command parameters
                string exchangeJson = CreateNoParamsJsonCommand(CommunicateCategory.CALLLOG, EnumOperate.QUERY);
                //Query data
                string strCallRevData = GetSocketQueryContent(socketQuery, exchangeJson);


                // An empty reply or the reply code 0003 counts as no data and leaves the list
                // null.
                if (!string.IsNullOrEmpty(strCallRevData) && strCallRevData != "0003")
                {
                    callLst = JsonConvert.DeserializeObject<List<CallModel>>(strCallRevData);
                }
            }
            catch (Exception exception)
            {
                LogMessager.WriteInfo("Query calendar exception:" + exception.Message);
            }
            finally
            {
                // This runs on success and on failure, so the socket is released even when the
                // reply cannot be deserialized.
                SocketFactory.getInstence().CloseDisposeSocket(socketQuery, SerialNumber);
            }


            // A list is not IConvertible, so Convert.ChangeType returns it only when T is exactly
            // List<CallModel>; any other T throws InvalidCastException. A null list comes back as
            // null.
            return (T)Convert.ChangeType(callLst, typeof(T));
        }


        public override string Export(string targetPath, object exportObject)
        {
            return "";
        }


        public override string Import(object importObject)
        {
            List<CallModel> callLogLst = null;
            // Any other argument type leaves the list null.
            if (importObject is List<CallModel>)
            {
                callLogLst = importObject as List<CallModel>;
            }
            string execResult = "";
            socketExport = SocketFactory.getInstence().GetSocket(SerialNumber);
            try
            {
                int faildCount = 0;
                // One dictionary is reused for every entry. It is cleared at the end of each pass;
                // without that, the second Add of "number" would throw on the duplicate key.
                Dictionary<string, string> paramDic = new Dictionary<string, string>();
                foreach (CallModel model in callLogLst)
                {
                    // IsSkip ends the loop between entries. Entries sent before the skip stay
                    // counted in the result.
                    if (IsSkip)
                        break;
                    CheckSuspendThread();


                    OnSingleTransferItemEvent(model.cachedname);
                    paramDic.Add("number", model.number);
                    paramDic.Add("duration", model.duration);
                    paramDic.Add("date", model.Date);
                    paramDic.Add("type", model.type);
                    //Set the command parameters
                    string exchangeJson = CreateNoParamsJsonCommand(CommunicateCategory.CALLLOG, EnumOperate.IMPORT, paramDic);
                    //Query data
                    var quereyCode = GetSocketQueryContent(socketExport, exchangeJson);


                    // Any reply other than 0000 counts as one failed entry. The success event is
                    // raised with false, 0, 1 for a failure and with true, 1, 1 for a success.
                    if (quereyCode != "0000")
                    {
                        OnSingleTransferSuccessEvent(false, 0, 1);
                        faildCount++;
                    }
                    else
                    {
                        OnSingleTransferSuccessEvent(true, 1, 1);
                    }


                    paramDic.Clear();
                }


                // For example, 5 entries with 2 non-0000 replies give "0000|FAILED:2". An
                // exception anywhere in the loop returns 0001 instead, and the failure count is
                // dropped.
                if (faildCount > 0)
                {
                    execResult = "0000|FAILED:" + faildCount.ToString();
                }
                else
                {
                    execResult = "0000";
                }
            }
            catch (Exception exception)
            {
                execResult = "0001";
                LogMessager.WriteInfo("Insert calendar exception:" + exception.Message);
            }
            finally
            {
                SocketFactory.getInstence().CloseDisposeSocket(socketExport, SerialNumber);
            }
            return execResult;
        }


        public override string Delete(object deleteObject)
        {
            List<CallModel> callLogLst = null;
            if (deleteObject is List<CallModel>)
            {
                callLogLst = deleteObject as List<CallModel>;
            }
            string execResult = "";
            Socket socket = SocketFactory.getInstence().GetSocket(SerialNumber);
            try
            {
                int faildCount = 0;
                Dictionary<string, string> paramDic = new Dictionary<string, string>();
                foreach (CallModel model in callLogLst)
                {
                    if (IsSkip)
                        break;
                    CheckSuspendThread();


                    OnSingleTransferItemEvent(model.cachedname);
                    // Entries are identified by their id. Unlike Import, no per-entry success
                    // event is raised, only the item event.
                    paramDic.Add("callId", model.id);
                    //Set the command parameters
                    string exchangeJson = CreateNoParamsJsonCommand(CommunicateCategory.CALLLOG, EnumOperate.DELETE, paramDic);
                    //Query data
                    var quereyCode = GetSocketQueryContent(socket, exchangeJson);
                    if (quereyCode != "0000")
                    {
                        faildCount++;
                    }
                    paramDic.Clear();
                }


                if (faildCount > 0)
                {
                    execResult = "0000|FAILED:" + faildCount.ToString();
                }
                else
                {
                    execResult = "0000";
                }
            }
            catch (Exception exception)
            {
                execResult = "0001";


                LogMessager.WriteInfo("Insert calendar exception:" + exception.Message);
            }
            finally
            {
                SocketFactory.getInstence().CloseDisposeSocket(socket, SerialNumber);
            }
            return execResult;
        }


        /// <summary>
        /// Closes whichever of the query and import sockets is still held and sets each field to
        /// null, so a second StopQuery call does nothing.
        /// </summary>
        public override void StopQuery()
        {
            if (socketQuery != null)
            {
                SocketFactory.getInstence().CloseDisposeSocket(socketQuery, SerialNumber);
                socketQuery.Dispose();
                socketQuery = null;
            }
            if (socketExport != null)
            {
                SocketFactory.getInstence().CloseDisposeSocket(socketExport, SerialNumber);
                socketExport.Dispose();
                socketExport = null;
            }
        }
    }
}
