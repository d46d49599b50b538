/*
 * Recovers deleted contact rows from the backed-up contacts2.db and merges them with the rows
 * still present into one list of contact models, one per raw contact id. InitNormalDataBase must
 * set dbPath first. QueryDataBaseDelData then runs QueryCareTableModel, which opens the
 * connection, loads the mimetypes table and resolves column indices of the data table. It then
 * starts the DelDataSingleStand scan, which hands recovered records back through GetResultJson.
 * After the scan, ContactDBExist reads the live data rows and GroupExist merges them in, while
 * GetContactValueType sorts every row into a field of its contact by mimetype.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AndroidSqliteDAO.Model.InfomationModel;
using AndroidSqliteDAO.Model;
using System.Data.SQLite;
using System.Data;
using AndroidSqliteDAO.Utility;
using ToolsHelper.SysLog;

namespace AndroidSqliteDAO.AndroidDataBaseDAl
{
    /// <summary>
    /// Keeps the state that the calls share: dbPath, tableName, careColumnArray, careLen,
    /// tableDelModels and the inherited connection helpers from AbstractDataBase, plus the two
    /// lists below.
    /// </summary>
    public class ContactDBDAL : AbstractDataBase, AndroidSqliteDAO.InterfaceBase.IDataBase
    {
        /// <summary>
        /// 联系人类型数据
        /// </summary>
        List<ContactMimeTypeModel> mimeTypeList = null;

        /// <summary>
        /// 用来缓存删除的联系人对象
        /// </summary>
        public List<ContactDALModel> ContactDelItemList = null;

        /// <summary>
        /// Signature for DeleteDataModelEvent handlers; each call receives one contact model.
        /// </summary>
        public delegate void DeleteDataModelHandler(ContactDALModel contactModel);

        public event DeleteDataModelHandler DeleteDataModelEvent;

        /// <summary>
        /// 根据备份的指定路径下的联系人数据库[contacts2.db]件创建数据库访问连接对象
        /// 用于后续所有数据库访问操作
        /// </summary>
        /// <param name="backupPath"></param>
        /// <returns></returns>
        public bool InitNormalDataBase(string backupPath)
        {
            // Path.Combine only joins the parts; if the file is missing the method returns false
            // but dbPath is still left pointing at the missing file.
            dbPath = Path.Combine(backupPath, "contacts2.db");

            if (string.IsNullOrEmpty(dbPath) || !File.Exists(dbPath))
                return false;

            return true;
        }

        /// <summary>
        /// 查询已删除的数据
        /// </summary>
        /// <returns>成功:true;失败:false</returns>
        public bool QueryDataBaseDelData()
        {
            LogMessager.WriteInfo("QueryDataBaseDelData method.start query Contact deleted datas.");
            bool ret = false;
            //查找关键字段(创建查询条件语句使用)
            if (QueryCareTableModel())
            {
                // GetResultJson is passed as the callback, so recovered records reach this class
                // only through it; ret is the scan's own result and does not depend on the
                // live-row merge below.
                ret = DelDataSingleStand.CreateInstence().QueryDelData(
                         dbPath, tableName, GetResultJson, careColumnArray, careLen,true);

                // ContactDBExist reads the current rows through its own Query call, and this step
                // runs whether the scan returned true or false.
                ContactDBExist existDB = new ContactDBExist();
                List<ContactDALModel> existList = existDB.QueryContactDelBySQL(dbPath);
                GroupExist(existList);
            }
            // When QueryCareTableModel fails, neither the scan nor the live-row merge runs and
            // false is returned.
            return ret;
        }

        /// <summary>
        /// Merges live rows into ContactDelItemList by RawContactId and then gives every contact
        /// without a name a display name taken from its other data.
        /// </summary>
        private void GroupExist(List<ContactDALModel> contactExist)
        {
            // When the scan recovered nothing, the list is still null; it is made here for the
            // live rows.
            if (ContactDelItemList == null && contactExist != null && contactExist.Count > 0)
            {
                ContactDelItemList = new List<ContactDALModel>();
            }
            if (ContactDelItemList != null)
            {
                if (contactExist != null)
                {
                    foreach (ContactDALModel item in contactExist)
                    {
                        // Matches on RawContactId only, so each live row joins the first contact
                        // that already has that id, whether it was recovered or added earlier in
                        // this loop.
                        ContactDALModel model = ContactDelItemList.Find(delegate(ContactDALModel delM)
                        {
                            return delM.RawContactId == item.RawContactId;
                        });
                        if (model == null)
                        {
                            // For a new contact the row is both target and source, so its own
                            // value lands in its own lists; for example a phone row with
                            // ContactValue "123" adds "123" to its PhoneNumber.
                            GetContactValueType(item, item);
                            ContactDelItemList.Add(item);
                        }
                        else
                        {
                            GetContactValueType(model, item);
                        }
                    }
                }
                // Name fallback order is first phone, then first email, then first IM, then
                // ContactValue; for example, a contact with no name row, PhoneNumber ["555"] and
                // EmailAddress ["a@b"] gets ContactName "555".
                foreach (ContactDALModel item in ContactDelItemList)
                {
                    if (string.IsNullOrEmpty(item.ContactName))
                    {
                        if (item.PhoneNumber != null && item.PhoneNumber.Count > 0)
                        {
                            item.ContactName = item.PhoneNumber[0].Value;
                        }
                        else if (item.EmailAddress != null && item.EmailAddress.Count > 0)
                        {
                            item.ContactName = item.EmailAddress[0].Value;
                        }
                        else if (item.ImAddress != null && item.ImAddress.Count > 0)
                        {
                            item.ContactName = item.ImAddress[0].Value;
                        }
                        else
                        {
                            // ContactValue here is the data1 value of whichever row created this
                            // entry, so the name may be any kind of data.
                            item.ContactName = item.ContactValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 通过查询数据库的表结构来筛选出可用作查询删除数据的字段
        /// </summary>
        /// <returns></returns>
        public override bool QueryCareTableModel()
        {
            // Opens the connection, loads mimetypes, then resolves two column sets of the data
            // table: the key columns that go to the scan and the wider set used to decode what it
            // recovers; returns false if the connection fails, either lookup comes back empty, or
            // anything throws.
            bool ret = true;
            //首先打开数据库连接
            if (OpenDBCon(dbPath, true))
            {
                try
                {
                    //获取所有联系人类型
                    GetMineTypeTableObject();

                    //需要查询的关键字
                    List<string> caseList = new List<string>();

                    // The column indices of these two columns become careColumnArray and are
                    // passed to the scan in QueryDataBaseDelData.
                    caseList.Add("raw_contact_id");
                    caseList.Add("data1");

                    // tableName is shared state; QueryDataBaseDelData passes this same value to
                    // the scan.
                    tableName = "data";
                    List<TableModel> tableModels = QueryTableColumnIndex(caseList, tableName);
                    if (tableModels == null || tableModels.Count == 0)
                    {
                        ret = false;
                    }
                    if (ret)
                    {
                        //需要读出数据的关键字
                        List<int> caseListIndex = new List<int>();
                        foreach (TableModel tableModel in tableModels)
                        {
                            caseListIndex.Add (tableModel.Cid);
                        }
                        // For example, if QueryTableColumnIndex returns raw_contact_id with Cid 3
                        // and data1 with Cid 4, careColumnArray is {3, 4} and careLen is 2.
                        careColumnArray = caseListIndex.ToArray();
                        careLen = caseListIndex.Count;

                        //需要查询的关键字
                        List<string> fieldList = new List<string>();
                        // These names are later compared with each property's PropertyMapping
                        // MatchName in GetResultJson, so each column here decides which model
                        // property a recovered value can fill.
                        fieldList.Add("mimetype_id");
                        fieldList.Add("raw_contact_id");

                        fieldList.Add("data1");
                        fieldList.Add("data2");
                        fieldList.Add("data3");
                        fieldList.Add("data7");
                        fieldList.Add("data8");
                        fieldList.Add("data9");
                        fieldList.Add("data10");

                        // tableDelModels drives decoding: GetResultJson looks up each recovered
                        // column by matching its index to a Cid in this list.
                        tableDelModels = QueryTableColumnIndex(fieldList, tableName);
                        if (tableDelModels == null || tableDelModels.Count == 0)
                        {
                            ret = false;
                        }
                    }
                }
                catch (Exception e)
                {
					// The exception is only logged; the caller sees false and skips the scan.
					LogMessager.WriteInfo("Message:" + e.ToString());
					ret = false;
				}

                // The connection is closed even when the lookup threw; the result is then false.
                CloseDBCon(true);

                return ret;
            }
            return false;
        }

        /// <summary>
        /// Callback for the scan: each dictionary key is one recovered record and its value lists
        /// that record's columns with their indices and hex-encoded content.
        /// </summary>
        internal void GetResultJson(String jsonString)
        {
            if(string.IsNullOrEmpty(jsonString))
            {
                return;
            }

            Dictionary<string, List<Column>> jsonCacheList = JsonSerializer.Parse<Dictionary<string, List<Column>>>(jsonString);
            if (jsonCacheList == null)
                return;

            // Created lazily so that GroupExist later finds a list to merge into even if the live
            // data yields nothing.
            if (ContactDelItemList == null)
            {
                ContactDelItemList = new List<ContactDALModel>();
            }

            DelDataSingleStand delSingle = DelDataSingleStand.CreateInstence();

            foreach (string key in jsonCacheList.Keys)
            {
                List<Column> columnList = jsonCacheList[key];
                if (columnList == null || columnList.Count == 0)
                {
                    continue;
                }

                // Pause checkpoint; if skipping was requested, the method returns for the whole
                // batch and the records merged so far stay in the list.
                CheckSuspendThread();
                if (IsSkip)
                {
                    return;
                }

                try
                {
                    // A fresh model per record; properties with no matching recovered column keep
                    // their defaults.
                    ContactDALModel model = new ContactDALModel();
                    foreach (TableModel item in tableDelModels)
                    {
                        // Recovered columns are found by index, not by name, so the Cid stored by
                        // QueryCareTableModel must refer to the same table layout the scan read.
                        Column column = columnList.Find(delegate(Column t) { return t.columnIndex == item.Cid; });
                        if (column != null)
                        {
                            object objValue = delSingle.ConvertColumnHexTextToObject(column);
                            // A column that fails to convert is skipped and leaves its property at
                            // the default.
                            if (objValue == null)
                                continue;

                            CheckSuspendThread();
                            if (IsSkip)
                            {
                                // This break stops filling the current record only; the model is
                                // still merged below with whatever was set so far.
                                break;
                            }

                            // Stores the public instance properties in the inherited properties
                            // field; they are fetched again for every column.
                            properties = model.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
                            foreach (PropertyInfo onePropertyInfo in properties)
                            {
                                PropertyMappingAttribute[] attributes = (PropertyMappingAttribute[])onePropertyInfo.GetCustomAttributes(typeof(PropertyMappingAttribute), true);
                                // A property matches when its MatchName contains the column name,
                                // compared in lower case, and only the first matching property is
                                // tried.
                                if (attributes != null && attributes.Count() != 0 && !string.IsNullOrEmpty(attributes[0].MatchName) && (attributes[0].MatchName.ToLower().Contains(item.Name.ToLower())))
                                {
                                    try
                                    {
                                        // The value is set only when CheckPropertyTypeIsEqual
                                        // accepts it; string values are passed through
                                        // CommonTool.FilterTextContent first.
                                        if (delSingle.CheckPropertyTypeIsEqual(onePropertyInfo, objValue))
                                        {
                                            if (onePropertyInfo.PropertyType.Name.ToLower() == "string")
                                            {
                                                objValue = CommonTool.FilterTextContent(objValue.ToString());
                                            }
                                            onePropertyInfo.SetValue(model, objValue, null);
                                        }
                                        // The search stops after the first matching property
                                        // whether or not the value was set, so a type mismatch
                                        // leaves that column unused.
                                        break;
                                    }
                                    catch { break; }
                                }
                            }
                        }
                    }
                    // Records that share a RawContactId are merged into the first contact with
                    // that id instead of being added again.
                    ContactDALModel findModel = ContactDelItemList.Find(delegate(ContactDALModel delM)
                    {
                        return delM.RawContactId == model.RawContactId;
                    });
                    if (findModel == null)
                    {
                        GetContactValueType(model, model);
                        ContactDelItemList.Add(model);
                    }
                    else
                    {
                        GetContactValueType(findModel, model);
                    }
                }
                catch (Exception e)
                {
					// A failure loses only this record; the loop goes on with the next key.
					LogMessager.WriteInfo("Get contact object failed.Message:" + e.ToString());
				}
            }
        }

        /// <summary>
        /// Sorts one data row (currentModel) into the merged contact (model) by the mimetype string
        /// that mimeTypeList gives for its MimetypeId; list kinds skip values already present,
        /// while single-value kinds either keep the first value or take the latest.
        /// </summary>
        private void GetContactValueType(ContactDALModel model, ContactDALModel currentModel)
        {
            string mimeType = "";
            if (mimeTypeList != null)
            {
                // The row's MimetypeId is matched against mimetypes._id loaded by
                // GetMineTypeTableObject.
                ContactMimeTypeModel mime = mimeTypeList.Find(delegate(ContactMimeTypeModel type) { return type.Id == currentModel.MimetypeId; });
                if (mime != null)
                {
                    mimeType = mime.Mimetype;
                }
            
                // If the id is not in mimeTypeList, the row adds nothing to the contact.
                if (!string.IsNullOrEmpty(mimeType))
                {
                    switch (mimeType)
                    {
                        case "vnd.android.cursor.item/email_v2":
                            // Email, IM, phone and event values are deduplicated by exact Value
                            // match, so "123" and "1 23" are kept as two entries.
                            ContactValueModel emailModel = model.EmailAddress.Find(delegate(ContactValueModel email) { return email.Value == currentModel.ContactValue; });
                            if (null == emailModel)
                            {
                                emailModel = new ContactValueModel();
                                emailModel.MineType = currentModel.MimetypeId.ToString();
                                emailModel.Lable = currentModel.Data3;
                                emailModel.Value = currentModel.ContactValue;
                                ContactValueModel tmpEmail=model.EmailAddress.Find (delegate(ContactValueModel email){return email.Value==emailModel.Value;});
                                if (null != tmpEmail) //重复数据
                                    break;
                                model.EmailAddress.Add(emailModel);
                            }
                            break;
                        case "vnd.android.cursor.item/im":
                            ContactValueModel imModel = model.ImAddress.Find(delegate(ContactValueModel data){return data.Value == currentModel.ContactValue;});
                            if (null == imModel)
                            {
                                imModel = new ContactValueModel();
                                imModel.MineType = currentModel.MimetypeId.ToString();
                                imModel.Value = currentModel.ContactValue;
                                ContactValueModel tmpImModel=model.ImAddress.Find(delegate(ContactValueModel im){return im.Value==imModel.Value;});
                                if (null != tmpImModel) //重复数据
                                    break;
                                model.ImAddress.Add(imModel);
                            }
                            break;
                        case "vnd.android.cursor.item/nickname":
                            // Nickname keeps the first value that arrives; later nickname rows are
                            // ignored.
                            if (string.IsNullOrEmpty(model.NickName))
                            {
                                model.NickName = currentModel.ContactValue;
                            }
                            break;
                        case "vnd.android.cursor.item/organization":
                            // Organization, SIP address and identity are overwritten, so the last
                            // row merged wins.
                            model.Organization = currentModel.ContactValue;
                            break;
                        case "vnd.android.cursor.item/phone_v2":
                            ContactValueModel phoneModel = model.PhoneNumber.Find(delegate(ContactValueModel number) { return number.Value == currentModel.ContactValue; });
                            if (null == phoneModel)
                            {
                                phoneModel = new ContactValueModel();
                                phoneModel.MineType = currentModel.MimetypeId.ToString();
                                phoneModel.Value = currentModel.ContactValue;
                                ContactValueModel tmpNumberModel=model.PhoneNumber.Find (delegate(ContactValueModel number){return number.Value==phoneModel.Value;});
                                if (null != tmpNumberModel) //重复数据
                                    break;
                                model.PhoneNumber.Add(phoneModel);
                            }
                            break;
                        case "vnd.android.cursor.item/sip_address":
                            model.Sip_address = currentModel.ContactValue;
                            break;
                        case "vnd.android.cursor.item/name":
                            // FirstName comes from Data3 and LastName from Data2 of the row; these
                            // two always take the latest name row.
                            model.FirstName = currentModel.Data3;
                            model.LastName = currentModel.Data2;
                            if (string.IsNullOrEmpty(model.ContactName))
                            {
                                // ContactName keeps the first name row only, with the control
                                // characters \x1c and \x0c and line breaks removed; for example
                                // "Ann\r\nLee" becomes "AnnLee".
                                model.ContactName = currentModel.ContactValue.Replace("\x1c", "").Replace("\x0c", "").Replace("\n", "").Replace("\r", "");
                            }
                            break;
                        case "vnd.android.cursor.item/postal-address_v2":
                            // The address list is created on first use, and addresses are
                            // deduplicated by Street, which holds ContactValue.
                            if (model.Postal_address == null)
                            {
                                model.Postal_address = new List<ContactPostalAddress>();
                            }
                            ContactPostalAddress addModel = model.Postal_address.Find(delegate(ContactPostalAddress postAdress) { return postAdress.Street == currentModel.ContactValue; });
                            if (null == addModel)
                            {
                                addModel = new ContactPostalAddress();
                                addModel.MineType = currentModel.MimetypeId.ToString();
                                addModel.Country = currentModel.Country;
                                addModel.Province = currentModel.Province;
                                addModel.City = currentModel.City;
                                addModel.Street = currentModel.ContactValue;
                                addModel.PotalCode = currentModel.PostCode;
                                model.Postal_address.Add(addModel);
                            }
                            break;
                        case "vnd.android.cursor.item/identity":
                            model.Identity = currentModel.ContactValue;
                            break;
                        case "vnd.android.cursor.item/website":
                            // Websites and relations carry no label, only the value and mimetype
                            // id.
                            ContactValueModel webModel = model.WebSites.Find(delegate(ContactValueModel number) { return number.Value == currentModel.ContactValue; });
                            if (null == webModel)
                            {
                                webModel = new ContactValueModel();
                                webModel.MineType = currentModel.MimetypeId.ToString();
                                webModel.Value = currentModel.ContactValue;
                                model.WebSites.Add(webModel);
                            }
                            break;
                        case "vnd.android.cursor.item/relation":
                            ContactValueModel relationModel = model.RelationsDatas.Find(delegate(ContactValueModel number) { return number.Value == currentModel.ContactValue; });
                            if (null == relationModel)
                            {
                                relationModel = new ContactValueModel();
                                relationModel.MineType = currentModel.MimetypeId.ToString();
                                relationModel.Value = currentModel.ContactValue;
                                model.RelationsDatas.Add(relationModel);
                            }
                            break;
                        case "vnd.android.cursor.item/contact_event":
                            ContactValueModel eventModel = model.EventDatas.Find(delegate(ContactValueModel data) { return data.Value == currentModel.ContactValue; });
                            if (null == eventModel)
                            {
                                eventModel = new ContactValueModel();
                                eventModel.MineType = currentModel.MimetypeId.ToString();
                                // Events take their label from Data3, as emails do.
                                eventModel.Lable = currentModel.Data3;
                                eventModel.Value = currentModel.ContactValue;
                                ContactValueModel tmpEventModel=model.EventDatas.Find (delegate(ContactValueModel ev){return ev.Value==eventModel.Value;});
                                if (null != tmpEventModel) //重复数据
                                    break;
                                model.EventDatas.Add(eventModel);
                            }
                            break;
                        case "vnd.android.cursor.item/note":
                            // Note keeps the first value; later note rows are ignored.
                            if (string.IsNullOrEmpty(model.Note))
                            {
                                model.Note = currentModel.ContactValue;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// 获取mimetypes表
        /// </summary>
        /// <returns></returns>
        private void GetMineTypeTableObject()
        {
            //查找数据是否存在
            if (CheckTableExist("mimetypes"))
            {
                //创建存放数据对象
                if (mimeTypeList != null && mimeTypeList.Count > 0)
                {
                    // The previous list is dropped so that ids from an earlier database cannot
                    // match rows of this one.
                    mimeTypeList.Clear();
                    mimeTypeList = null;
                }
                mimeTypeList = new List<ContactMimeTypeModel>();
                using (SQLiteCommand sqlCommand = new SQLiteCommand(dbConnection))
                {
                    // Reads every row; _id is what data.mimetype_id refers to, and mimetype is the
                    // string that the switch in GetContactValueType compares.
                    string sqlStr = "select _id,mimetype from mimetypes";
                    sqlCommand.CommandText = sqlStr;

                    using (SQLiteDataReader reader = sqlCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ContactMimeTypeModel model = new ContactMimeTypeModel();

                            // Column 0 is _id, read by position because it is first in the select
                            // list.
                            model.Id = reader.GetInt32(0);
                            model.Mimetype = reader["mimetype"].ToString();

                            mimeTypeList.Add(model);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads the rows still present in the data table through the base class's attribute-mapped
    /// Query and turns them into ContactDALModel objects for GroupExist.
    /// </summary>
    public class ContactDBExist : AbstractDataBase
    {
        /// <summary>
        /// Row shape for Query: each PropertyMapping MatchName ties a property to a column of the
        /// data table; the string fields start as "" so columns without a value stay empty.
        /// </summary>
        class ContactsModel
        {
            long _mimetypeId;
            [PropertyMapping(MatchName = "mimetype_id")]
            public long MimetypeId
            {
                get { return _mimetypeId; }
                set { _mimetypeId = value; }
            }

            long _rawContactId;
            [PropertyMapping(MatchName = "raw_contact_id")]
            public long RawContactId
            {
                get { return _rawContactId; }
                set { _rawContactId = value; }
            }

            string _contactValue = "";
            /// <summary>
            /// 联系人号码
            /// </summary>
            [PropertyMapping(MatchName = "data1")]
            public string ContactValue
            {
                get { return _contactValue; }
                set { _contactValue = value; }
            }

            /// <summary>
            /// In this shape data2 maps to LastName and data3 to FirstName.
            /// </summary>
            string _lastName = "";
            //姓
            [PropertyMapping(MatchName = "data2")]
            public string LastName
            {
                get { return _lastName; }
                set { _lastName = value; }
            }

            string _firstName = "";
            //名
            [PropertyMapping(MatchName = "data3")]
            public string FirstName
            {
                get { return _firstName; }
                set { _firstName = value; }
            }

            /// <summary>
            /// The address parts come from data7 to data10: City from data7, Province from data8,
            /// PostCode from data9 and Country from data10.
            /// </summary>
            string _country = "";
            //国家
            [PropertyMapping(MatchName = "data10")]
            public string Country
            {
                get { return _country; }
                set { _country = value; }
            }

            string _province = "";
            //省份
            [PropertyMapping(MatchName = "data8")]
            public string Province
            {
                get { return _province; }
                set { _province = value; }
            }

            string _city = "";
            //城市
            [PropertyMapping(MatchName = "data7")]
            public string City
            {
                get { return _city; }
                set { _city = value; }
            }

            string _postCode = "";
            /// <summary>
            /// 邮编
            /// </summary>
            [PropertyMapping(MatchName = "data9")]
            public string PostCode
            {
                get { return _postCode; }
                set { _postCode = value; }
            }
        }

        /// <summary>
        /// 通过SQL获取联系人删除记录
        /// </summary>
        /// <param name="dbPath"></param>
        /// <returns></returns>
        public List<ContactDALModel> QueryContactDelBySQL(String dbPath, bool isCurrent = true)
        {
            List<ContactDALModel> ret = new List<ContactDALModel>();
            string tableName = "data";
            // Query opens its own access with the given path, so this call does not use the
            // connection of ContactDBDAL.
            List<ContactsModel> jsonCacheList = Query<ContactsModel>(dbPath, tableName);
            if (jsonCacheList != null)
            {
                foreach (ContactsModel item in jsonCacheList)
                {
                    ContactDALModel model = new ContactDALModel();
                    // Only these fields are copied; the contact lists and names are filled later
                    // by GetContactValueType during GroupExist.
                    model.RawContactId = item.RawContactId;
                    model.MimetypeId = item.MimetypeId;
					model.ContactValue = item.ContactValue;
					model.LastName = item.LastName;
					model.FirstName = item.FirstName;
					model.City = item.City;
					model.Province = item.Province;
					model.PostCode = item.PostCode;
					model.Country = item.Country;
                    ret.Add(model);
                }
            }
            return ret;
        }

        /// <summary>
        /// Always returns false; this class does not resolve column indices and is used only
        /// through QueryContactDelBySQL.
        /// </summary>
        public override bool QueryCareTableModel()
        {
            return false;
        }
    }
}
