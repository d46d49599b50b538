/*
 * Recovers deleted SMS and MMS conversations from an Android message database and its rollback
 * journal, and groups the recovered rows into SMSChatDALModel chats held in SMSDelItemList.
 * InitNormalDataBase picks either the mmssms.db file set or the bugle_db file set.
 * QueryDataBaseDelData then walks that layout's tables; for each table it first calls a care-table
 * method, which sets the shared tableName and tableDelModels, and then hands
 * DelDataSingleStand.QueryDelData a callback that parses the recovered rows from JSON. The
 * callbacks map columns onto model properties through PropertyMappingAttribute and merge each row
 * into an existing chat or a new one, by address or by conversation id. Earlier tables feed later
 * ones: address rows fill smsAddressList and pdu rows fill pduDALList, and both lists are read
 * when part and threads rows are placed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data.SQLite;
using System.Reflection;

using ToolsHelper.Tool;
using ToolsHelper.SysLog;

using AndroidSqliteDAO.Model;
using AndroidSqliteDAO.Model.InfomationModel;
using AndroidSqliteDAO.InterfaceBase;
using AndroidSqliteDAO.Utility;

namespace AndroidSqliteDAO.AndroidDataBaseDAl
{
    /// <summary>
    /// Holds the per-run state that the query methods and the callbacks share. dbPath, journalPath,
    /// tableName, tableDelModels, careColumnArray, careLen, properties, dbConnection and the
    /// suspend and skip checks are inherited, not declared here. Calling InitNormalDataBase first
    /// is what sets dbPath, journalPath and the layout flag that QueryDataBaseDelData depends on.
    /// </summary>
    public class SMSDBDAL : AbstractDataBase, IDataBase
    {
        /// <summary>
        /// 已删除数据数组
        /// </summary>
        public List<SMSChatDALModel> SMSDelItemList;

        /// <summary>
        /// Rows recovered from the pdu table, replaced by a new list each time the pdu care-table
        /// lookup succeeds. GetPartResultJson and GetThreadsResultJson borrow MessageType, Date and
        /// ThreadId from it when no address entry fits a row. It stays null until the pdu query has
        /// run once.
        /// </summary>
        List<SMSChatDALModel> pduDALList;
        /// <summary>
        /// Set by InitNormalDataBase when mmssms.db is absent. It makes QueryDataBaseDelData read
        /// the parts, messages and conversations tables instead of the sms, addr, pdu, part and
        /// threads tables.
        /// </summary>
        bool isGoogleDevcie = false;
        int index = 0;
        /// <summary>
        /// Address information per message id. GetSMSAttachAddressTableObject fills it from the
        /// live addr table, GetAddressResultJson then extends it with deleted addr rows, and the
        /// part and threads callbacks look entries up by MsgId.
        /// </summary>
        List<AddressDALModel> smsAddressList;

        double deleChatTimeSpan = Tools.GetCurrentUnixMilliseconds();
        
        #region initialize data region

        /// <summary>
        /// 初始化普通数据库
        /// </summary>
        /// <param name="backupPath"></param>
        /// <returns></returns>
        public bool InitNormalDataBase(string backupPath)
        {
            // The journal is probed before the database. When mmssms.db-journal is missing, the
            // bugle_db journal path is used even if mmssms.db itself exists. Only the sms query
            // reads the journal later.
            journalPath = Path.Combine(backupPath, "mmssms.db-journal");
            if (!File.Exists(journalPath))
            {
                journalPath = Path.Combine(backupPath, "bugle_db-journal");
            }

            // mmssms.db wins when both database files exist. Only its absence switches dbPath to
            // bugle_db and sets isGoogleDevcie.
            dbPath = Path.Combine(backupPath, "mmssms.db");

            if (!File.Exists(dbPath))
            {
                isGoogleDevcie = true;
                dbPath = Path.Combine(backupPath, "bugle_db");
            }

            // Returns false when neither database file exists, for example a backup folder that
            // holds only a journal. In that case isGoogleDevcie has already been set to true.
            if (string.IsNullOrEmpty(dbPath) || !File.Exists(dbPath))
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Get deleted Data region

        /// <summary>
        /// 查询被删除的数据
        /// </summary>
        /// <returns></returns>
        public bool QueryDataBaseDelData()
        {
            // Each table follows the same pattern: a care-table call sets tableName and
            // tableDelModels, and the QueryDelData call right after it reads them. The two calls
            // must therefore stay paired and in this order, or a callback would map columns of
            // another table.
            LogMessager.WriteInfo("QueryDataBaseDelData method.start query sms deleted datas.");

            // Each QueryDelData call overwrites isSucess, so the value returned is that of the
            // last table actually queried, not a combined result.
            bool isSucess = false;
            DelDataSingleStand singleStand = DelDataSingleStand.CreateInstence();

            // Creating the list only when it is null keeps chats from earlier calls. Every
            // callback appends to this list and searches it.
            if (SMSDelItemList == null)
            {
                SMSDelItemList=new List<SMSChatDALModel>();
            }

            // The connection opened here serves the care-table lookups and the direct reads of the
            // addr and conversations tables. It is closed after all tables are done. If it cannot
            // be opened, the method returns false at once and nothing is parsed.
            if (OpenDBCon(dbPath, true))
            {
                if (isGoogleDevcie)
                {
                    // parts rows create the chats, keyed by ConversationId. This pass must
                    // therefore run before the messages pass, which only updates messages found
                    // here.
                    if (QueryGoolgleCareTableModel())
                    {
                        isSucess = singleStand.QueryDelData(dbPath, tableName, GetGoolgleResultJson, careColumnArray, careLen, true);
                    }

                    // messages rows do not add data; they only correct MessageType on messages
                    // already recovered from parts, matched by conversation id and date.
                    if (QueryGoolgleMessagesCareTableModel())
                    {
                        isSucess = singleStand.QueryDelData(dbPath, tableName, GetGoolgleMessagesResultJson, careColumnArray, careLen, true);
                    }

                    // 从conversations表中获取threads
                    GetConversationTableObject();
                }
                else
                {
                    #region in different situation need these variables
                    
                    // Loads the live addr table into smsAddressList before any deleted rows are
                    // parsed, so part and threads rows can find addresses of messages that still
                    // exist in the database.
                    GetSMSAttachAddressTableObject();

                    #endregion

                    // sms rows are matched to chats by address, so this pass decides the chat
                    // grouping that the part and threads rows later join.
                    if (QueryCareTableModel())
                    {
                        isSucess = singleStand.QueryDelData(dbPath, tableName, GetResultJson, careColumnArray, careLen, true);
                    }
                    if (QueryCareTableModel())
                    {
                        isSucess = singleStand.QueryDelData(dbPath, tableName, GetResultJson, careColumnArray, careLen, true);
                        // Also recovers sms rows from the rollback journal, with the same callback
                        // and column set. GetResultJson drops a journal message whose text and
                        // date are already in the chat it matches.
                        singleStand.QueryDelDataFromJournal(dbPath, journalPath, tableName, GetResultJson, careColumnArray, careLen, true);
                    }

                    // Deleted addr rows are merged into smsAddressList. This pass must come before
                    // the part and threads queries, which look addresses up there.
                    if (QueryAddrCareTableModel())
                    {
                        isSucess = singleStand.QueryDelData(dbPath, tableName, GetAddressResultJson, careColumnArray, careLen, true);
                    }

                    if (QueryPDUCareTableModel())
                    {
                        // A fresh list for each run, so part and threads rows only borrow values
                        // from pdu rows of the current database.
                        pduDALList = new List<SMSChatDALModel>();
                        isSucess = singleStand.QueryDelData(dbPath, tableName, GetPDUResultJson, careColumnArray, careLen, true);
                    }

                    // part rows read both smsAddressList and pduDALList, which is why this pass
                    // follows the addr and pdu passes.
                    if (QueryPartCareTableModel())
                    {
                        isSucess = singleStand.QueryDelData(dbPath, tableName, GetPartResultJson, careColumnArray, careLen, true);
                    }

                    // 从threads表中获取threads
                    if (QueryThreadsCareTableModel())
                    {
                        // threads rows are matched last, so they can join chats created by sms and
                        // part rows or fill in an empty ContactName on them.
                        isSucess = singleStand.QueryDelData(dbPath, tableName, GetThreadsResultJson, careColumnArray, careLen, true);
                    }
                }

                this.CloseDBCon(true);
            }
            else
            {
                return false;
            }
            return isSucess;
        }

        /// <summary>
        /// 查询要关心的表中字段模型集合
        /// </summary>
        /// <returns></returns>
        public override bool QueryCareTableModel()
        {
            // Returns false only when the column lookup runs and yields no columns, and a false
            // result keeps QueryDataBaseDelData from querying the table.
            bool isSucess = true;
            List<string> careColumn = new List<string>();
            List<string> columnList;
            // seen, read and body are passed to CreateCareColumn, which prepares the
            // careColumnArray and careLen that QueryDelData receives. This set is separate from
            // the mapped columns below.
            careColumn.Add("seen");
            careColumn.Add("read");
            careColumn.Add("body");
            // tableName is shared state. QueryDelData and QueryTableColumnIndex read it, so it
            // must be set before both.
            tableName = "sms";
            if (CreateCareColumn(careColumn))
            {
                columnList = new List<string>();
                columnList.Add("thread_id");
                columnList.Add("address");
                columnList.Add("date");
                columnList.Add("read");
                columnList.Add("type");
                columnList.Add("body");
                // tableDelModels is the list GetResultJson walks, so only these six columns can
                // reach the model. A column left out here is never mapped, even if it was
                // recovered.
                tableDelModels = QueryTableColumnIndex(columnList, tableName);
                if (tableDelModels == null || tableDelModels.Count == 0)
                {
                    isSucess = false;
                }
            }
            return isSucess;
        }
        /// <summary>
        /// 查询要关心的表中字段模型集合
        /// </summary>
        /// <returns></returns>
        public bool QueryThreadsCareTableModel()
        {
            // Same pattern as QueryCareTableModel for the threads table. It prepares the columns
            // that GetThreadsResultJson maps onto SMSChatDALModel.
            bool isSucess = true;
            List<string> careColumn = new List<string>();
            List<string> columnList;
            careColumn.Add("snippet");
            careColumn.Add("read");
            tableName = "threads";
            if (CreateCareColumn(careColumn))
            {
                columnList = new List<string>();
                columnList.Add("date");
                columnList.Add("recipient_ids");
                columnList.Add("recipient_address");
                columnList.Add("name");
                columnList.Add("snippet");
                columnList.Add("read");
                columnList.Add("type");
                // recipient_ids and recipient_address are listed so that a row can carry its
                // address or an id for looking one up in smsAddressList.
                tableDelModels = QueryTableColumnIndex(columnList, tableName);
                if (tableDelModels == null || tableDelModels.Count == 0)
                {
                    isSucess = false;
                }
            }
            return isSucess;
        }
        /// <summary>
        /// 查询要关心的表中字段模型集合
        /// </summary>
        /// <returns></returns>
        public bool QueryPDUCareTableModel()
        {
            // Same pattern for the pdu table. The columns chosen here are the ones
            // GetPDUResultJson stores in pduDALList for later borrowing.
            bool isSucess = true;
            List<string> careColumn = new List<string>();
            List<string> columnList;
            careColumn.Add("date");
            careColumn.Add("read");
            tableName = "pdu";
            if (CreateCareColumn(careColumn))
            {
                columnList = new List<string>();
                columnList.Add("thread_id");
                columnList.Add("date");
                columnList.Add("read");
                columnList.Add("msg_box");
                columnList.Add("smilext");
                // thread_id, date and msg_box are the values the part and threads callbacks copy
                // from a pdu row.
                tableDelModels = QueryTableColumnIndex(columnList, tableName);
                if (tableDelModels == null || tableDelModels.Count == 0)
                {
                    isSucess = false;
                }
            }
            return isSucess;
        }
        /// <summary>
        /// 查询要关心的表中字段模型集合
        /// </summary>
        /// <returns></returns>
        public bool QueryAddrCareTableModel()
        {
            // Same pattern for the addr table. GetAddressResultJson maps these three columns onto
            // AddressDALModel.
            bool isSucess = true;
            List<string> careColumn = new List<string>();
            List<string> columnList;
            careColumn.Add("address");
            careColumn.Add("type");
            tableName = "addr";
            if (CreateCareColumn(careColumn))
            {
                columnList = new List<string>();
                columnList.Add("msg_id");
                columnList.Add("address");
                columnList.Add("type");
                // msg_id keys the entry in smsAddressList, and type decides which of the address
                // cases in GetAddressResultJson applies.
                tableDelModels = QueryTableColumnIndex(columnList, tableName);
                if (tableDelModels == null || tableDelModels.Count == 0)
                {
                    isSucess = false;
                }
            }
            return isSucess;
        }
        /// <summary>
        /// 查询要关心的表中字段模型集合
        /// </summary>
        /// <returns></returns>
        public bool QueryPartCareTableModel()
        {
            // Same pattern for the part table, feeding GetPartResultJson.
            bool isSucess = true;
            List<string> careColumn = new List<string>();
            List<string> columnList;
            careColumn.Add("ct");
            careColumn.Add("text");
            tableName = "part";
            if (CreateCareColumn(careColumn))
            {
                columnList = new List<string>();
                columnList.Add("mid");
                columnList.Add("ct");
                columnList.Add("text");
                // mid links a part to its addr entries, and ct lets the callback keep only
                // text/plain parts.
                tableDelModels = QueryTableColumnIndex(columnList, tableName);
                if (tableDelModels == null || tableDelModels.Count == 0)
                {
                    isSucess = false;
                }
            }
            return isSucess;
        }

        /// <summary>
        /// 查询要关心的表中字段模型集合
        /// </summary>
        /// <returns></returns>
        public bool QueryGoolgleCareTableModel()
        {
            // Same pattern for the parts table of the bugle_db layout, feeding
            // GetGoolgleResultJson.
            bool isSucess = true;
            List<string> careColumn = new List<string>();
            List<string> columnList;
            careColumn.Add("text");
            careColumn.Add("timestamp");
            tableName = "parts";
            if (CreateCareColumn(careColumn))
            {
                columnList = new List<string>();
                columnList.Add("conversation_id");
                columnList.Add("timestamp");
                columnList.Add("content_type");
                columnList.Add("text");
                // conversation_id groups the recovered text into chats, and timestamp becomes the
                // message date used for duplicate checks.
                tableDelModels = QueryTableColumnIndex(columnList, tableName);
                if (tableDelModels == null || tableDelModels.Count == 0)
                {
                    isSucess = false;
                }
            }
            return isSucess;
        }

        /// <summary>
        /// 查询要关心的表中字段模型集合
        /// </summary>
        /// <returns></returns>
        public bool QueryGoolgleMessagesCareTableModel()
        {
            // Same pattern for the messages table of the bugle_db layout, feeding
            // GetGoolgleMessagesResultJson.
            bool isSucess = true;
            List<string> careColumn = new List<string>();
            List<string> columnList;
            careColumn.Add("received_timestamp");
            careColumn.Add("message_status");
            tableName = "messages";
            if (CreateCareColumn(careColumn))
            {
                columnList = new List<string>();
                columnList.Add("conversation_id");
                columnList.Add("received_timestamp");
                columnList.Add("message_status");
                // received_timestamp and message_status are the two values that callback compares
                // and maps onto an existing message.
                tableDelModels = QueryTableColumnIndex(columnList, tableName);
                if (tableDelModels == null || tableDelModels.Count == 0)
                {
                    isSucess = false;
                }
            }
            return isSucess;
        }

        /// <summary>
        /// Turns recovered parts rows into chats keyed by ConversationId. A row without text is
        /// dropped. A new ConversationId starts a chat with its first message, and a known one
        /// receives the message only if it has no message with the same text and date.
        /// </summary>
        internal void GetGoolgleResultJson(string jsonString)
        {
            // An empty string means nothing was recovered, and the shared list is left as it is,
            // with no log line written.
            if (string.IsNullOrEmpty(jsonString)) return;

            DelDataSingleStand singleStand = DelDataSingleStand.CreateInstence();
            // Each dictionary entry is one recovered row, and its value lists the row's columns,
            // each tagged with its index in the table.
            Dictionary<string, List<Column>> objlist = JsonSerializer.Parse<Dictionary<string, List<Column>>>(jsonString);
            if (objlist != null)
            {
                foreach (string key in objlist.Keys)
                {
                    List<Column> columnList = objlist[key];

                    // A row with no columns is skipped without building a model.
                    if (columnList == null || columnList.Count == 0) continue;

                    // Checked once per row, so a skip request stops the parse between rows, and
                    // rows already merged stay in SMSDelItemList.
                    this.CheckSuspendThread();
                    if (IsSkip) break;

                    SMSChatDALModel model = new SMSChatDALModel();
                    // The loop walks the care columns, not the row. A care column missing from the
                    // recovered row, or one that converts to null, leaves its property at the
                    // model default.
                    foreach (TableModel tableModel in tableDelModels)
                    {
                        // Columns are matched by table column index (Cid), not by their position
                        // in the list.
                        Column column = columnList.Find(t => t.columnIndex == tableModel.Cid);
                        if (column == null) continue;

                        object k = null;
                        k = singleStand.ConvertColumnHexTextToObject(column);
                        if (k == null) continue;

                        // Public instance properties are read again for every column. The result
                        // depends only on the model type, and it is stored in the inherited
                        // properties field.
                        properties = model.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                        foreach (PropertyInfo pro in properties)
                        {
                            PropertyMappingAttribute[] attr = (PropertyMappingAttribute[])pro.GetCustomAttributes(typeof(PropertyMappingAttribute), true);

                            // Only properties whose PropertyMappingAttribute has a non-empty
                            // MatchName take part in the mapping.
                            if (attr == null || attr.Count() == 0 || string.IsNullOrEmpty(attr[0].MatchName)) continue;

                            string lowMatchName = !string.IsNullOrEmpty(attr[0].MatchName) ? attr[0].MatchName.ToLower() : "";

                            bool IsMatchName = false;
                            // A MatchName holding a comma is treated as a list and matched by
                            // substring, so a MatchName such as "text,body" matches column text.
                            // Without a comma, the column name must equal MatchName, ignoring
                            // case.
                            if (lowMatchName.Contains(","))
                            {
                                if (lowMatchName.Contains(tableModel.Name.ToLower()))
                                    IsMatchName = true;
                            }
                            else if (lowMatchName.Equals(tableModel.Name.ToLower()))
                            {
                                IsMatchName = true;
                            }

                            if (IsMatchName)
                            {
                                // The first matching property ends the search whether or not the
                                // value fits its type. A type mismatch, or an exception while
                                // setting the value, leaves that property unset and moves on to
                                // the next column.
                                try
                                {
                                    if (singleStand.CheckPropertyTypeIsEqual(pro, k))
                                    {
                                        // String values pass through CommonTool.FilterTextContent
                                        // before they are stored, and other types are stored as
                                        // converted.
                                        if (pro.PropertyType.Name.ToLower() == "string")
                                        {
                                            k = CommonTool.FilterTextContent(k.ToString());
                                        }

                                        pro.SetValue(model, k, null);
                                    }
                                    break;
                                }
                                catch
                                {
                                    break;
                                }
                            }
                        }
                    }

                    // A row with no text yields neither a message nor a chat, even if its other
                    // columns were recovered.
                    if (string.IsNullOrEmpty(model.SmsText)) continue;

                    // Chats from this table are grouped by ConversationId alone, and addresses
                    // play no part in finding them.
                    SMSChatDALModel temchatModel = SMSDelItemList.Find(chat => chat.ConversationId == model.ConversationId);

                    if (temchatModel == null)
                    {
                        if (!string.IsNullOrEmpty(model.Address))
                        {
                            // The chat's AddressList starts with the row's own address when there
                            // is one, so an address-less chat keeps an empty list.
                            model.AddressList.Add(model.Address);
                        }

                        SMSMessageDALModel smsModel = new SMSMessageDALModel();
                        smsModel.SmsText = model.SmsText;
                        smsModel.Date = model.Date;
                        smsModel.IsRead = model.IsRead;
                        smsModel.MessageType = model.MessageType;
                        // Messages from this table are marked Normal.
                        smsModel.SmsType = (int)EnumSmstype.Normal;
                        smsModel.Address = model.Address;
                        if (!string.IsNullOrEmpty(model.SmsText))
                        {
                            model.MessageList.Add(smsModel);
                        }

                        SMSDelItemList.Add(model);
                    }
                    else
                    {
                        // Text and date must both match for the row to be dropped, so the same
                        // text at another time is kept as a second message.
                        SMSMessageDALModel temModel = temchatModel.MessageList.Find(smsModel => smsModel.SmsText == model.SmsText && smsModel.Date == model.Date);

                        if (temModel == null)
                        {
                            SMSMessageDALModel smsModel = new SMSMessageDALModel();
                            smsModel.SmsText = model.SmsText;
                            smsModel.Date = model.Date;
                            smsModel.IsRead = model.IsRead;
                            smsModel.MessageType = model.MessageType;
                            smsModel.SmsType = (int)EnumSmstype.Normal;
                            smsModel.Address = model.Address;
                            if (!string.IsNullOrEmpty(model.SmsText))
                            {
                                temchatModel.MessageList.Add(smsModel);
                            }
                        }
                    }

                    index++;
                    deleChatTimeSpan++;
                }
            }
            // The logged count is the number of chats in SMSDelItemList, not the number of rows
            // parsed by this call.
            LogMessager.WriteInfo("Get deleted SMS data count:" + SMSDelItemList.Count.ToString());
        }

        /// <summary>
        /// Reads recovered messages rows only to correct MessageType on messages already recovered
        /// from parts. It adds no chats and no messages, and a row that matches nothing is ignored.
        /// </summary>
        internal void GetGoolgleMessagesResultJson(string jsonString)
        {
            if (string.IsNullOrEmpty(jsonString)) return;

            DelDataSingleStand singleStand = DelDataSingleStand.CreateInstence();
            Dictionary<string, List<Column>> objlist = JsonSerializer.Parse<Dictionary<string, List<Column>>>(jsonString);
            if (objlist != null)
            {
                foreach (string key in objlist.Keys)
                {
                    List<Column> columnList = objlist[key];

                    if (columnList == null || columnList.Count == 0) continue;

                    this.CheckSuspendThread();
                    if (IsSkip) break;

                    // Columns are mapped onto GoogleMessages with the same attribute rules as the
                    // other callbacks.
                    GoogleMessages model = new GoogleMessages();
                    foreach (TableModel tableModel in tableDelModels)
                    {
                        Column column = columnList.Find(t => t.columnIndex == tableModel.Cid);
                        if (column == null) continue;

                        object k = null;
                        k = singleStand.ConvertColumnHexTextToObject(column);
                        if (k == null) continue;

                        properties = model.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                        foreach (PropertyInfo pro in properties)
                        {
                            PropertyMappingAttribute[] attr = (PropertyMappingAttribute[])pro.GetCustomAttributes(typeof(PropertyMappingAttribute), true);

                            if (attr == null || attr.Count() == 0 || string.IsNullOrEmpty(attr[0].MatchName)) continue;

                            string lowMatchName = !string.IsNullOrEmpty(attr[0].MatchName) ? attr[0].MatchName.ToLower() : "";

                            bool IsMatchName = false;
                            if (lowMatchName.Contains(","))
                            {
                                if (lowMatchName.Contains(tableModel.Name.ToLower()))
                                    IsMatchName = true;
                            }
                            else if (lowMatchName.Equals(tableModel.Name.ToLower()))
                            {
                                IsMatchName = true;
                            }

                            if (IsMatchName)
                            {
                                try
                                {
                                    if (singleStand.CheckPropertyTypeIsEqual(pro, k))
                                    {
                                        if (pro.PropertyType.Name.ToLower() == "string")
                                        {
                                            k = CommonTool.FilterTextContent(k.ToString());
                                        }
                                        
                                        pro.SetValue(model, k, null);
                                    }
                                    break;
                                }
                                catch
                                {
                                    break;
                                }
                            }
                        }
                    }

                    // A ThreadId of -1 skips the row.
                    if (model.ThreadId != -1)
                    {
                        // The row's ThreadId is compared with each chat's ConversationId to find
                        // the chat the message belongs to.
                        SMSChatDALModel chatModel = SMSDelItemList.Find(chat => chat.ConversationId == model.ThreadId);

                        if (chatModel != null)
                        {
                            // The message is matched on date alone, so when two messages in the
                            // chat share a date, only the first one found is updated.
                            SMSMessageDALModel smsModel = chatModel.MessageList.Find(sms => sms.Date == model.Date);
                            if (smsModel != null)
                            {
                                // The mapping as coded: a value of 1 gives MessageType 2, a value
                                // of 100 gives 1, and any other value gives 2.
                                if (model.MessageType == 1)
                                    smsModel.MessageType = 2;
                                else if (model.MessageType == 100)
                                    smsModel.MessageType = 1;
                                else
                                    smsModel.MessageType = 2;
                            }
                        }
                    }
                }
            }
            LogMessager.WriteInfo("Get deleted SMS data count:" + SMSDelItemList.Count.ToString());
        }

        /// <summary>
        /// Turns recovered sms rows into chats matched by address. Each row with a body is compared
        /// with the chats already in SMSDelItemList, joined to the first chat that matches, or else
        /// started as a new chat. This method serves both the database pass and the journal pass.
        /// </summary>
        internal void GetResultJson(string jsonString)
        {
            if (string.IsNullOrEmpty(jsonString)) return;

            DelDataSingleStand singleStand = DelDataSingleStand.CreateInstence();
            Dictionary<string, List<Column>> objlist = JsonSerializer.Parse<Dictionary<string, List<Column>>>(jsonString);
            if (objlist != null)
            {
                foreach (string key in objlist.Keys)
                {
                    List<Column> columnList = objlist[key];

                    if (columnList == null || columnList.Count == 0) continue;

                    this.CheckSuspendThread();
                    if (IsSkip) break;

                    SMSChatDALModel model = new SMSChatDALModel();
                    foreach (TableModel tableModel in tableDelModels)
                    {
                        Column column = columnList.Find(t => t.columnIndex == tableModel.Cid);
                        if (column == null) continue;

                        object k = null;
                        k = singleStand.ConvertColumnHexTextToObject(column);
                        if (k == null) continue;

                        properties = model.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                        foreach (PropertyInfo pro in properties)
                        {
                            PropertyMappingAttribute[] attr = (PropertyMappingAttribute[])pro.GetCustomAttributes(typeof(PropertyMappingAttribute), true);

                            if (attr == null || attr.Count() == 0 || string.IsNullOrEmpty(attr[0].MatchName)) continue;

                            string lowMatchName = !string.IsNullOrEmpty(attr[0].MatchName) ? attr[0].MatchName.ToLower() : "";

                            bool IsMatchName = false;
                            if (lowMatchName.Contains(","))
                            {
                                if (lowMatchName.Contains(tableModel.Name.ToLower()))
                                    IsMatchName = true;
                            }
                            else if (lowMatchName.Equals(tableModel.Name.ToLower()))
                            {
                                IsMatchName = true;
                            }

                            if (IsMatchName)
                            {
                                try
                                {
                                    if (singleStand.CheckPropertyTypeIsEqual(pro, k))
                                    {
                                        if (pro.PropertyType.Name.ToLower() == "string")
                                        {
                                            k = CommonTool.FilterTextContent(k.ToString());
                                        }

                                        pro.SetValue(model, k, null);                                      
                                    }
                                    break;
                                }
                                catch
                                {
                                    break;
                                }
                            }
                        }
                    }

                    // Rows without a body are dropped before any address matching takes place.
                    if (string.IsNullOrEmpty(model.SmsText)) continue;


                    SMSChatDALModel chatModel = null;
                    foreach (SMSChatDALModel tem in SMSDelItemList)
                    {
                        // A chat with no addresses is skipped; the chats after it are still
                        // compared.
                        if (tem.AddressList.Count == 0) continue;
                        // For a chat with one address, the chat's own Address property is
                        // compared. By length: if both are up to 5 characters they must be equal;
                        // if one is short and the other long they never match; if both are over 13
                        // they must be equal; otherwise the last four characters decide. For
                        // example, 5551234567 (10) and +15551234567 (12) both end in 4567 and
                        // match.
                        if (tem.AddressList.Count == 1)
                        {
                            #region one address
                            
                            if (model.Address.Length <= 5 && tem.Address.Length <= 5)
                            {
                                if (tem.Address != model.Address) continue;
                                chatModel = tem;
                                break;
                            }
                            else if ((model.Address.Length > 5 && tem.Address.Length <= 5) || (model.Address.Length <= 5 && tem.Address.Length > 5))
                            {
                                continue;
                            }
                            else if (model.Address.Length > 13 && tem.Address.Length > 13)
                            {
                                if (tem.Address != model.Address) continue;
                                chatModel = tem;
                                break;
                            }
                            else
                            {
                                // Both lengths are over 5 here, so taking the last four characters
                                // cannot run past the start of either string.
                                string address = model.Address.Substring(model.Address.Length - 4, 4);
                                string temAddress = tem.Address.Substring(tem.Address.Length - 4, 4);
                                if (address != temAddress) continue;
                                chatModel = tem;
                                break;
                            }
                            #endregion
                        }
                        else
                        {
                            #region many address

                            // For a chat with several addresses, a short row address must appear
                            // in the list exactly. A longer one matches any list entry over 5
                            // characters that has the same last four characters.
                            if (model.Address.Length <= 5)
                            {
                                if (!tem.AddressList.Contains(model.Address)) continue;
                                chatModel = tem;
                                break;
                            }
                            else
                            {
                                bool IsBreak = false;
                                foreach (string temAddress in tem.AddressList)
                                {
                                    if (temAddress.Length > 5)
                                    {
                                        string address = model.Address.Substring(model.Address.Length - 4, 4);
                                        string trueAdd = temAddress.Substring(temAddress.Length - 4, 4);
                                        if (address == trueAdd)
                                        {
                                            IsBreak = true;
                                            chatModel = tem;
                                            break;
                                        }
                                    }
                                }
                                // Leaves the chat loop once the inner loop has found a match.
                                // Without this, the outer loop would go on, and a later chat that
                                // also matched would replace chatModel.
                                if (IsBreak) break;
                            }

                            #endregion
                        } 
                    }

                    // When no chat matched, the row becomes a new chat whose first address and
                    // first message come from the row itself.
                    if (chatModel == null)
                    {
                        if (!string.IsNullOrEmpty(model.Address))
                        {
                            model.AddressList.Add(model.Address);
                        }

                        SMSMessageDALModel smsModel = new SMSMessageDALModel();
                        smsModel.SmsText = model.SmsText;
                        smsModel.Date = model.Date;
                        smsModel.IsRead = model.IsRead;
                        smsModel.MessageType = model.MessageType;
                        smsModel.SmsType = (int)EnumSmstype.Normal;
                        smsModel.Address = model.Address;
                        if (!string.IsNullOrEmpty(model.SmsText))
                        {
                            model.MessageList.Add(smsModel);
                        }

                        SMSDelItemList.Add(model);
                    }
                    else
                    {
                        // add address
                        string temAddress = chatModel.AddressList.Find(address => address.Contains(model.Address) || model.Address.Contains(address));
                        // An address is added to the chat only when no existing entry contains it
                        // or is contained in it. For example, with 5551234567 already listed,
                        // +15551234567 contains it and is not added.
                        if (string.IsNullOrEmpty(temAddress) && !string.IsNullOrEmpty(model.Address))
                        {
                            if (!chatModel.AddressList.Contains(model.Address))
                            {
                                chatModel.AddressList.Add(model.Address);
                            }
                        }

                        // As for parts rows, a message is dropped only when the chat already holds
                        // one with the same text and date. This is what keeps journal copies of
                        // rows found in the database from doubling.
                        SMSMessageDALModel temModel = chatModel.MessageList.Find(smsModel => smsModel.SmsText == model.SmsText && smsModel.Date == model.Date);

                        if (temModel == null)
                        {
                            SMSMessageDALModel smsModel = new SMSMessageDALModel();
                            smsModel.SmsText = model.SmsText;
                            smsModel.Date = model.Date;
                            smsModel.IsRead = model.IsRead;
                            smsModel.MessageType = model.MessageType;
                            smsModel.SmsType = (int)EnumSmstype.Normal;
                            smsModel.Address = model.Address;
                            if (!string.IsNullOrEmpty(model.SmsText))
                            {
                                chatModel.MessageList.Add(smsModel);
                            }
                        }
                    }

                    // index counts rows that were merged here and in the parts callback, and it is
                    // not reset between calls.
                    index++;
                
                }
            }
            LogMessager.WriteInfo("Get deleted SMS data count:" + SMSDelItemList.Count.ToString());
        }

        /// <summary>
        /// Collects recovered pdu rows into pduDALList without grouping them. They serve only as a
        /// source of MessageType, Date and ThreadId for part and threads rows.
        /// </summary>
        internal void GetPDUResultJson(string jsonString)
        {
            if (string.IsNullOrEmpty(jsonString)) return;

            DelDataSingleStand singleStand = DelDataSingleStand.CreateInstence();
            Dictionary<string, List<Column>> objlist = JsonSerializer.Parse<Dictionary<string, List<Column>>>(jsonString);
            if (objlist != null)
            {
                foreach (string key in objlist.Keys)
                {
                    List<Column> columnList = objlist[key];

                    if (columnList == null || columnList.Count == 0) continue;

                    this.CheckSuspendThread();
                    if (IsSkip) break;

                    SMSChatDALModel model = new SMSChatDALModel();
                    // The same attribute-driven mapping as the other callbacks, onto
                    // SMSChatDALModel.
                    foreach (TableModel tableModel in tableDelModels)
                    {
                        Column column = columnList.Find(t => t.columnIndex == tableModel.Cid);
                        if (column == null) continue;

                        object k = null;
                        k = singleStand.ConvertColumnHexTextToObject(column);
                        if (k == null) continue;

                        properties = model.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                        foreach (PropertyInfo pro in properties)
                        {
                            PropertyMappingAttribute[] attr = (PropertyMappingAttribute[])pro.GetCustomAttributes(typeof(PropertyMappingAttribute), true);

                            if (attr == null || attr.Count() == 0 || string.IsNullOrEmpty(attr[0].MatchName)) continue;

                            string lowMatchName = !string.IsNullOrEmpty(attr[0].MatchName) ? attr[0].MatchName.ToLower() : "";

                            bool IsMatchName = false;
                            if (lowMatchName.Contains(","))
                            {
                                if (lowMatchName.Contains(tableModel.Name.ToLower()))
                                    IsMatchName = true;
                            }
                            else if (lowMatchName.Equals(tableModel.Name.ToLower()))
                            {
                                IsMatchName = true;
                            }

                            if (IsMatchName)
                            {
                                try
                                {
                                    if (singleStand.CheckPropertyTypeIsEqual(pro, k))
                                    {
                                        if (pro.PropertyType.Name.ToLower() == "string")
                                        {
                                            k = CommonTool.FilterTextContent(k.ToString());
                                        }

                                        pro.SetValue(model, k, null);
                                    }
                                    break;
                                }
                                catch
                                {
                                    break;
                                }
                            }
                        }
                    }
                    // Every row with columns is kept, even one where nothing mapped, so list
                    // positions follow the order in which rows are recovered. GetPartResultJson
                    // and GetThreadsResultJson index this list by position in their fallback.
                    pduDALList.Add(model);
                }
            }
            LogMessager.WriteInfo("Get deleted SMS data count:" + SMSDelItemList.Count.ToString());
        }

        /// <summary>
        /// Turns recovered part rows into MMS messages. Only text/plain parts with text are kept.
        /// Each one takes its address and type from smsAddressList by message id, or failing that
        /// from a pdu row, and is then merged into a chat by the same address rules as sms rows.
        /// </summary>
        internal void GetPartResultJson(string jsonString)
        {
            if (string.IsNullOrEmpty(jsonString)) return;
            // count is the number of rows handled so far, skipped ones included, and serves as a
            // position in pduDALList.
            int count = 0;

            DelDataSingleStand singleStand = DelDataSingleStand.CreateInstence();
            Dictionary<string, List<Column>> objlist = JsonSerializer.Parse<Dictionary<string, List<Column>>>(jsonString);
            if (objlist != null)
            {
                foreach (string key in objlist.Keys)
                {
                    List<Column> columnList = objlist[key];

                    if (columnList == null || columnList.Count == 0) continue;

                    this.CheckSuspendThread();
                    if (IsSkip) break;

                    SMSChatDALModel model = new SMSChatDALModel();
                    foreach (TableModel tableModel in tableDelModels)
                    {
                        Column column = columnList.Find(t => t.columnIndex == tableModel.Cid);
                        if (column == null) continue;

                        object k = null;
                        k = singleStand.ConvertColumnHexTextToObject(column);
                        if (k == null) continue;

                        properties = model.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                        foreach (PropertyInfo pro in properties)
                        {
                            PropertyMappingAttribute[] attr = (PropertyMappingAttribute[])pro.GetCustomAttributes(typeof(PropertyMappingAttribute), true);

                            if (attr == null || attr.Count() == 0 || string.IsNullOrEmpty(attr[0].MatchName)) continue;

                            string lowMatchName = !string.IsNullOrEmpty(attr[0].MatchName) ? attr[0].MatchName.ToLower() : "";

                            // Here any MatchName that contains the column name matches; there is
                            // no separate comma rule.
                            if (lowMatchName.Contains(tableModel.Name.ToLower()))
                            {
                                try
                                {
                                    if (singleStand.CheckPropertyTypeIsEqual(pro, k))
                                    {
                                        if (pro.PropertyType.Name.ToLower() == "string")
                                        {
                                            k = CommonTool.FilterTextContent(k.ToString());
                                        }
                                        
                                        pro.SetValue(model, k, null);
                                    }
                                    break;
                                }
                                catch
                                {
                                    break;
                                }
                            }
                        }
                    }

                    // Non-text parts and empty texts still advance count before being skipped.
                    if (model.CT != "text/plain")
                    {
                        count++;
                        continue;
                    }

                    if (string.IsNullOrEmpty(model.SmsText))
                    {
                        count++;
                        continue;
                    }

                    // All addr entries for the part's mid are applied in turn, so the last entry's
                    // MessageType and Address win, while every non-empty address is collected into
                    // AddressList.
                    List<AddressDALModel> addressList = smsAddressList.FindAll(address => address.MsgId == model.PartMId);
                    if (addressList != null && addressList.Count > 0)
                    {
                        foreach (AddressDALModel address in addressList)
                        {
                            model.MessageType = address.MessageType;

                            model.Address = address.Address;
                            if (!string.IsNullOrEmpty(address.Address))
                            {
                                if (!model.AddressList.Contains(address.Address))
                                {
                                    model.AddressList.Add(address.Address);
                                }
                            }
                        }
                    }
                    else if (pduDALList != null && pduDALList.Count > 0)
                    {
                        // The pdu fallback first looks for a pdu whose SmsText contains the part
                        // text. Failing that, it uses the pdu at position count, or the last pdu
                        // when count is past the end; for example, with 3 pdu rows and count 5,
                        // the third row is used.
                        bool isSucess = false;
                        foreach (SMSChatDALModel pdu in pduDALList)
                        {
                            if (!string.IsNullOrEmpty(pdu.SmsText) && pdu.SmsText.Contains(model.SmsText))
                            {
                                isSucess = true;
                                model.MessageType = pdu.MessageType;
                                model.Date = pdu.Date;
                                model.ThreadId = pdu.ThreadId;
                                break;
                            }
                        }

                        if (!isSucess)
                        {
                            if (pduDALList.Count > count)
                            {
                                model.MessageType = pduDALList[count].MessageType;
                                model.ThreadId = pduDALList[count].ThreadId;
                                model.Date = pduDALList[count].Date;
                            }
                            else
                            {
                                model.MessageType = pduDALList[pduDALList.Count - 1].MessageType;
                                model.ThreadId = pduDALList[pduDALList.Count - 1].ThreadId;
                                model.Date = pduDALList[pduDALList.Count - 1].Date;
                            }
                        }
                    }

                    SMSChatDALModel chatModel = null;
                    foreach (SMSChatDALModel tem in SMSDelItemList)
                    {
                        // A chat with no addresses ends the search here, so chats after it are not
                        // compared and the row may start a new chat. The remaining address rules
                        // are the same as in GetResultJson.
                        if (tem.AddressList.Count == 0) break;
                        if (tem.AddressList.Count == 1)
                        {
                            #region one address

                            if (model.Address.Length <= 5 && tem.Address.Length <= 5)
                            {
                                if (tem.Address != model.Address) continue;
                                chatModel = tem;
                                break;
                            }
                            else if ((model.Address.Length > 5 && tem.Address.Length <= 5) || (model.Address.Length <= 5 && tem.Address.Length > 5))
                            {
                                continue;
                            }
                            else if (model.Address.Length > 13 && tem.Address.Length > 13)
                            {
                                if (tem.Address != model.Address) continue;
                                chatModel = tem;
                                break;
                            }
                            else
                            {
                                string address = model.Address.Substring(model.Address.Length - 4, 4);
                                string temAddress = tem.Address.Substring(tem.Address.Length - 4, 4);
                                if (address != temAddress) continue;
                                chatModel = tem;
                                break;
                            }
                            #endregion
                        }
                        else
                        {
                            #region many address

                            if (model.Address.Length <= 5)
                            {
                                if (!tem.AddressList.Contains(model.Address)) continue;
                                chatModel = tem;
                                break;
                            }
                            else
                            {
                                bool IsBreak = false;
                                foreach (string temAddress in tem.AddressList)
                                {
                                    if (temAddress.Length > 5)
                                    {
                                        string address = model.Address.Substring(model.Address.Length - 4, 4);
                                        string trueAdd = temAddress.Substring(temAddress.Length - 4, 4);
                                        if (address == trueAdd)
                                        {
                                            IsBreak = true;
                                            chatModel = tem;
                                            break;
                                        }
                                    }
                                }
                                if (IsBreak) break;
                            }

                            #endregion
                        }
                    }

                    if (chatModel == null)
                    {
                        // Trim keeps a whitespace-only address out of the new chat's list.
                        if (!string.IsNullOrEmpty(model.Address.Trim()))
                        {
                            if (!model.AddressList.Contains(model.Address))
                            {
                                model.AddressList.Add(model.Address);
                            }
                        }

                        SMSMessageDALModel smsModel = new SMSMessageDALModel();
                        smsModel.SmsText = model.SmsText;
                        smsModel.Date = model.Date;
                        smsModel.IsRead = model.IsRead;
                        smsModel.MessageType = model.MessageType;
                        // Messages from part rows are marked Mms, where sms rows are marked
                        // Normal.
                        smsModel.SmsType = (int)EnumSmstype.Mms;
                        smsModel.Address = model.Address;
                        if (!string.IsNullOrEmpty(model.SmsText))
                        {
                            model.MessageList.Add(smsModel);
                        }

                        SMSDelItemList.Add(model);
                    }
                    else
                    {
                        // add address
                        string temAddress = chatModel.AddressList.Find(address => address.Contains(model.Address) || model.Address.Contains(address));
                        // Same containment rule as for sms rows: an address is added only when no
                        // listed address contains it or is contained in it.
                        if (string.IsNullOrEmpty(temAddress) && !string.IsNullOrEmpty(model.Address.Trim()))
                        {
                            if (!chatModel.AddressList.Contains(model.Address))
                            {
                                chatModel.AddressList.Add(model.Address);
                            }
                        }

                        // No duplicate check is made before appending, so a part recovered twice
                        // gives two messages in the chat.
                        SMSMessageDALModel smsModel = new SMSMessageDALModel();
                        smsModel.SmsText = model.SmsText;
                        smsModel.Date = model.Date;
                        smsModel.IsRead = model.IsRead;
                        smsModel.MessageType = model.MessageType;
                        smsModel.SmsType = (int)EnumSmstype.Mms;
                        smsModel.Address = model.Address;
                        if (!string.IsNullOrEmpty(model.SmsText))
                        {
                            chatModel.MessageList.Add(smsModel);
                        }                        
                    }

                    // Rows with no columns and rows cut off by a skip are not counted, so count
                    // can be lower than the number of entries in the JSON.
                    count++;
                }
            }
            LogMessager.WriteInfo("Get deleted SMS data count:" + SMSDelItemList.Count.ToString());
        }

        /// <summary>
        /// Turns recovered threads rows into messages. The address comes from the row itself or
        /// from smsAddressList by CanonicalAddressId, with the same pdu fallback as parts. The
        /// row's SmsText is then merged into a chat by the shared address rules, and an empty chat
        /// ContactName is filled from the row.
        /// </summary>
        internal void GetThreadsResultJson(string jsonString)
        {
            if (string.IsNullOrEmpty(jsonString)) return;
            // count numbers the threads rows handled, for the positional pdu fallback below.
            int count = 0;

            DelDataSingleStand singleStand = DelDataSingleStand.CreateInstence();
            Dictionary<string, List<Column>> objlist = JsonSerializer.Parse<Dictionary<string, List<Column>>>(jsonString);
            if (objlist != null)
            {
                foreach (string key in objlist.Keys)
                {
                    List<Column> columnList = objlist[key];

                    if (columnList == null || columnList.Count == 0) continue;

                    this.CheckSuspendThread();
                    if (IsSkip) break;

                    SMSChatDALModel model = new SMSChatDALModel();
                    foreach (TableModel tableModel in tableDelModels)
                    {
                        Column column = columnList.Find(t => t.columnIndex == tableModel.Cid);
                        if (column == null) continue;

                        object k = null;
                        k = singleStand.ConvertColumnHexTextToObject(column);
                        if (k == null) continue;

                        properties = model.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                        foreach (PropertyInfo pro in properties)
                        {
                            PropertyMappingAttribute[] attr = (PropertyMappingAttribute[])pro.GetCustomAttributes(typeof(PropertyMappingAttribute), true);

                            if (attr == null || attr.Count() == 0 || string.IsNullOrEmpty(attr[0].MatchName)) continue;
                            
                            string lowMatchName = !string.IsNullOrEmpty(attr[0].MatchName) ? attr[0].MatchName.ToLower() : "";

                            bool IsMatchName = false;
                            if (lowMatchName.Contains(","))
                            {
                                if (lowMatchName.Contains(tableModel.Name.ToLower()))
                                    IsMatchName = true;
                            }
                            else if (lowMatchName.Equals(tableModel.Name.ToLower()))
                            {
                                IsMatchName = true;
                            }

                            if (IsMatchName)
                            {
                                try
                                {
                                    if (singleStand.CheckPropertyTypeIsEqual(pro, k))
                                    {
                                        if (pro.PropertyType.Name.ToLower() == "string")
                                        {
                                            k = CommonTool.FilterTextContent(k.ToString());
                                        }

                                        pro.SetValue(model, k, null);
                                    }
                                    break;
                                }
                                catch
                                {
                                    break;
                                }
                            }
                        }
                    }

                    // An address taken from the row itself is used as it is. smsAddressList is
                    // consulted only when the row has none.
                    if (!string.IsNullOrEmpty(model.Address))
                    {
                        if (model.AddressList.Contains(model.Address) == false)
                        {
                            model.AddressList.Add(model.Address);
                        }
                    }
                    else
                    {
                        // CanonicalAddressId is compared with the MsgId of the addr entries, and
                        // the last matching entry sets Address and MessageType.
                        List<AddressDALModel> addressList = smsAddressList.FindAll(address => address.MsgId == model.CanonicalAddressId);
                        if (addressList != null && addressList.Count > 0)
                        {
                            foreach (AddressDALModel address in addressList)
                            {
                                model.MessageType = address.MessageType;

                                model.Address = address.Address;
                                if (!model.AddressList.Contains(address.Address))
                                {
                                    model.AddressList.Add(address.Address);
                                }
                            }
                        }
                        else if (pduDALList != null && pduDALList.Count > 0)
                        {
                            bool isSucess = false;
                            // The pdu fallback applies only when the row had no address and no
                            // addr entry matched, and it works as in GetPartResultJson.
                            foreach (SMSChatDALModel pdu in pduDALList)
                            {
                                if (!string.IsNullOrEmpty(pdu.SmsText) && pdu.SmsText.Contains(model.SmsText))
                                {
                                    isSucess = true;
                                    model.MessageType = pdu.MessageType;
                                    model.Date = pdu.Date;
                                    model.ThreadId = pdu.ThreadId;
                                    break;
                                }
                            }

                            if (!isSucess)
                            {
                                // The same positional fallback as for part rows, with count
                                // counting threads rows instead.
                                if (pduDALList.Count > count)
                                {
                                    model.MessageType = pduDALList[count].MessageType;
                                    model.ThreadId = pduDALList[count].ThreadId;
                                    model.Date = pduDALList[count].Date;
                                }
                                else
                                {
                                    model.MessageType = pduDALList[pduDALList.Count - 1].MessageType;
                                    model.ThreadId = pduDALList[pduDALList.Count - 1].ThreadId;
                                    model.Date = pduDALList[pduDALList.Count - 1].Date;
                                }
                            }
                        }
                    }

                    SMSChatDALModel chatModel = null;
                    foreach (SMSChatDALModel tem in SMSDelItemList)
                    {
                        // As for part rows, an address-less chat ends the search, and the rest of
                        // the matching follows GetResultJson.
                        if (tem.AddressList.Count == 0) break;
                        if (tem.AddressList.Count == 1)
                        {
                            #region one address

                            if (model.Address.Length <= 5 && tem.Address.Length <= 5)
                            {
                                if (tem.Address != model.Address) continue;
                                chatModel = tem;
                                break;
                            }
                            else if ((model.Address.Length > 5 && tem.Address.Length <= 5) || (model.Address.Length <= 5 && tem.Address.Length > 5))
                            {
                                continue;
                            }
                            else if (model.Address.Length > 13 && tem.Address.Length > 13)
                            {
                                if (tem.Address != model.Address) continue;
                                chatModel = tem;
                                break;
                            }
                            else
                            {
                                string address = model.Address.Substring(model.Address.Length - 4, 4);
                                string temAddress = tem.Address.Substring(tem.Address.Length - 4, 4);
                                if (address != temAddress) continue;
                                chatModel = tem;
                                break;
                            }
                            #endregion
                        }
                        else
                        {
                            #region many address

                            if (model.Address.Length <= 5)
                            {
                                if (!tem.AddressList.Contains(model.Address)) continue;
                                chatModel = tem;
                                break;
                            }
                            else
                            {
                                bool IsBreak = false;
                                foreach (string temAddress in tem.AddressList)
                                {
                                    if (temAddress.Length > 5)
                                    {
                                        string address = model.Address.Substring(model.Address.Length - 4, 4);
                                        string trueAdd = temAddress.Substring(temAddress.Length - 4, 4);
                                        if (address == trueAdd)
                                        {
                                            IsBreak = true;
                                            chatModel = tem;
                                            break;
                                        }
                                    }
                                }
                                if (IsBreak) break;
                            }

                            #endregion
                        }
                    }

                    if (chatModel == null)
                    {
                        if (!string.IsNullOrEmpty(model.Address.Trim()))
                        {
                            if (!model.AddressList.Contains(model.Address))
                            {
                                model.AddressList.Add(model.Address);
                            }
                        }

                        SMSMessageDALModel smsModel = new SMSMessageDALModel();
                        smsModel.SmsText = model.SmsText;
                        smsModel.Date = model.Date;
                        smsModel.IsRead = model.IsRead;
                        smsModel.MessageType = model.MessageType;
                        // threads rows are stored as Mms messages, as part rows are.
                        smsModel.SmsType = (int)EnumSmstype.Mms;
                        smsModel.Address = model.Address;
                        if (!string.IsNullOrEmpty(model.SmsText))
                        {
                            model.MessageList.Add(smsModel);
                        }

                        SMSDelItemList.Add(model);
                    }
                    else
                    {
                        // add address
                        string temAddress = chatModel.AddressList.Find(address => address.Contains(model.Address) || model.Address.Contains(address));
                        if (string.IsNullOrEmpty(temAddress) && !string.IsNullOrEmpty(model.Address.Trim()))
                        {
                            if (!chatModel.AddressList.Contains(model.Address))
                            {
                                chatModel.AddressList.Add(model.Address);
                            }
                        }

                        // add chat name
                        if (string.IsNullOrEmpty(chatModel.ContactName) && !string.IsNullOrEmpty(model.ContactName))
                        {
                            // The first non-empty name seen for a chat is kept, and later rows do
                            // not overwrite it. A new chat keeps the name mapped from its own row.
                            chatModel.ContactName = model.ContactName;
                        }

                        // No duplicate check is made before appending, so a threads row whose text
                        // matches an existing message still adds one.
                        SMSMessageDALModel smsModel = new SMSMessageDALModel();
                        smsModel.SmsText = model.SmsText;
                        smsModel.Date = model.Date;
                        smsModel.IsRead = model.IsRead;
                        smsModel.MessageType = model.MessageType;
                        smsModel.SmsType = (int)EnumSmstype.Mms;
                        smsModel.Address = model.Address;
                        if (!string.IsNullOrEmpty(model.SmsText))
                        {
                            chatModel.MessageList.Add(smsModel);
                        }
                    }

                    count++;
                }
            }
            LogMessager.WriteInfo("Get deleted SMS data count:" + SMSDelItemList.Count.ToString());
        }

        /// <summary>
        /// Merges recovered addr rows into smsAddressList, one entry per msg_id, and decides for
        /// each row whether it sets the entry's state, its address, or both.
        /// </summary>
        internal void GetAddressResultJson(string jsonString)
        {
            if (string.IsNullOrEmpty(jsonString)) return;

            DelDataSingleStand singleStand = DelDataSingleStand.CreateInstence();
            Dictionary<string, List<Column>> objlist = JsonSerializer.Parse<Dictionary<string, List<Column>>>(jsonString);
            if (objlist != null)
            {
                foreach (string key in objlist.Keys)
                {
                    List<Column> columnList = objlist[key];

                    if (columnList == null || columnList.Count == 0) continue;

                    this.CheckSuspendThread();
                    if (IsSkip) break;

                    AddressDALModel model = new AddressDALModel();
                    foreach (TableModel tableModel in tableDelModels)
                    {
                        Column column = columnList.Find(t => t.columnIndex == tableModel.Cid);
                        if (column == null) continue;

                        object k = null;
                        k = singleStand.ConvertColumnHexTextToObject(column);
                        if (k == null) continue;

                        properties = model.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                        foreach (PropertyInfo pro in properties)
                        {
                            PropertyMappingAttribute[] attr = (PropertyMappingAttribute[])pro.GetCustomAttributes(typeof(PropertyMappingAttribute), true);

                            if (attr == null || attr.Count() == 0 || string.IsNullOrEmpty(attr[0].MatchName)) continue;

                            string lowMatchName = !string.IsNullOrEmpty(attr[0].MatchName) ? attr[0].MatchName.ToLower() : "";
                            
                            // As in GetPartResultJson, any MatchName that contains the column name
                            // matches.
                            if (lowMatchName.Contains(tableModel.Name.ToLower()))
                            {
                                try
                                {
                                    if (singleStand.CheckPropertyTypeIsEqual(pro, k))
                                    {
                                        if (pro.PropertyType.Name.ToLower() == "string")
                                        {
                                            k = CommonTool.FilterTextContent(k.ToString());
                                        }

                                        pro.SetValue(model, k, null);
                                    }
                                    break;
                                }
                                catch
                                {
                                    break;
                                }
                            }
                        }
                    }

                    // Rows without an address are dropped and create no entry.
                    if (!string.IsNullOrEmpty(model.Address))
                    {
                        bool isAdd = false;
                        // Entries are keyed by MsgId, so a deleted row for a message already
                        // loaded from the live table updates that entry instead of adding a second
                        // one.
                        AddressDALModel addr = smsAddressList.Find(sms => sms.MsgId == model.MsgId);
                        if (addr == null)
                        {
                            addr = new AddressDALModel();
                            addr.MsgId = model.MsgId;
                            isAdd = true;
                        }
                        // There are three cases. The insert-address-token placeholder on a Send
                        // row only marks the entry send. A real address on a Send row marks the
                        // entry receive and stores the address. A real address on a Receive row
                        // stores the address when the entry is marked send or has no address yet.
                        // Any other row changes nothing.
                        if (model.Address.Equals("insert-address-token") && model.MessageType == (int)EnumSmsMessageType.Send)
                        {
                            // 插入地址后，有发送就是发送人
                            addr.MessageType = (int)EnumSMSState.send;
                        }
                        else if (!model.Address.Equals("insert-address-token") && model.MessageType == (int)EnumSmsMessageType.Send)
                        {
                            // 如果是发送，当前地址是对方地址
                            addr.MessageType = (int)EnumSMSState.receive;
                            addr.Address = model.Address;
                        }
                        else if (!model.Address.Equals("insert-address-token") && model.MessageType == (int)EnumSmsMessageType.Receive && (addr.MessageType == (int)EnumSMSState.send || string.IsNullOrEmpty(addr.Address)))
                        {
                            // 如果是接收,事先已经判断是发件人了，从地址中获取收件人地址
                            // Recovered rows come in page order, not rowid order: a recipient read
                            // before its sender row is kept until a sender's address replaces it.
                            addr.Address = model.Address;
                        }

                        // A new entry is added even when no case applied, and it then carries only
                        // its MsgId.
                        if (isAdd)
                        {
                            smsAddressList.Add(addr);
                        }
                    }
                }
            }
            // The logged count is the chat count, since this pass only updates smsAddressList.
            LogMessager.WriteInfo("Get deleted SMS data count:" + SMSDelItemList.Count.ToString());
        }

        #endregion
       
        #region Adapt not google device

        /// <summary>
        /// Reads the live addr table into a new smsAddressList using the same cases as
        /// GetAddressResultJson, except that a Receive row's address is stored only when the entry
        /// is already marked send. Because rows are read in query order, a receive row read before
        /// its message's send rows leaves no address.
        /// </summary>
        private void GetSMSAttachAddressTableObject()
        {
            // Without an addr table, smsAddressList is left as it was.
            if (!CheckTableExist("addr")) return;

            if (smsAddressList != null && smsAddressList.Count > 0)
            {
                smsAddressList.Clear();
                smsAddressList = null;
            }

            // The list is always replaced, so entries from an earlier run never mix with this
            // database's rows.
            smsAddressList = new List<AddressDALModel>();

            using (SQLiteCommand cmd = new SQLiteCommand(dbConnection))
            {
                // The query selects msg_id, address and type in that order; type and msg_id are
                // read by position, and address is read by name.
                string strSql = "select msg_id,address,type from addr";
                cmd.CommandText = strSql;

                using (SQLiteDataReader rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        bool isAdd = false;
                        int id = rd.GetInt32(0);
                        AddressDALModel addr = smsAddressList.Find(sms => sms.MsgId == id);
                        if (addr == null)
                        {
                            addr = new AddressDALModel();
                            addr.MsgId = id;
                            isAdd = true;
                        }

                        int type = rd.GetInt32(2);
                        string address = rd["address"].ToString();

                        // Rows with an empty address are skipped before being added, so a message
                        // that has only such rows gets no entry.
                        if (string.IsNullOrEmpty(address)) continue;

                        if (address.Equals("insert-address-token") && type == (int)EnumSmsMessageType.Send)
                        {
                            // 插入地址后，有发送就是发送人
                            addr.MessageType = (int)EnumSMSState.send;
                        }
                        else if (!address.Equals("insert-address-token") && type == (int)EnumSmsMessageType.Send)
                        {
                            // 如果是发送，当前地址是对方地址
                            addr.MessageType = (int)EnumSMSState.receive;
                            addr.Address = address;
                        }
                        else if (!address.Equals("insert-address-token") && type == (int)EnumSmsMessageType.Receive && addr.MessageType == (int)EnumSMSState.send)
                        {
                            // 如果是接收,事先已经判断是发件人了，从地址中获取收件人地址
                            addr.Address = address;
                        }

                        // As with deleted rows, a new entry is kept even if no case set its state
                        // or address.
                        if (isAdd)
                        {
                            smsAddressList.Add(addr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies each conversations row's sms_thread_id onto the chat whose ConversationId equals
        /// the row's _id. The chats come from the parts pass, so this must run after it, and rows
        /// for conversations that were not recovered are ignored.
        /// </summary>
        private void GetConversationTableObject()
        {
            // Without a conversations table, the chats keep whatever ThreadId the parts rows gave
            // them.
            if (!CheckTableExist("conversations")) return;

            using (SQLiteCommand cmd = new SQLiteCommand(dbConnection))
            {
                string strSql = "select _id,sms_thread_id from conversations";
                cmd.CommandText = strSql;

                using (SQLiteDataReader rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        int id = rd.GetInt32(0);
                        int thread_id = rd.GetInt32(1);

                        // Only the first chat with this ConversationId is updated. The parts
                        // callback adds at most one chat per ConversationId.
                        SMSChatDALModel model = SMSDelItemList.Find(chat => chat.ConversationId == id);
                        if (model != null)
                        {
                            model.ThreadId = thread_id;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
