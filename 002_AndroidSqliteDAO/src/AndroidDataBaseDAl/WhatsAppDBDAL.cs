/*
 * Reads a chat app's message database from a backup folder into a list of chat models, each with
 * its group members and messages. It then adds messages recovered from deleted records to that
 * same list. InitNormalDataBase must run first to set both database paths. QueryDataBaseData then
 * opens the connection, reads chat_list, fills each chat's members and messages, closes the
 * connection and hands over to QueryDataBaseDelData, which passes GetResultJson as a callback to
 * file recovered messages into matching or newly created chats. WAChatItemList is the public state
 * both passes share. MatchContactName is separate and reads the contact database over its own
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using System.Data.SqlClient;
using SysLog = ToolsHelper.SysLog;
using System.IO;
using AndroidSqliteDAO.Model;
using AndroidSqliteDAO.Utility;
using AndroidSqliteDAO.Model.InfomationModel;
using System.Reflection;

namespace AndroidSqliteDAO.AndroidDataBaseDAl
{
    /// <summary>
    /// dbPath, dbConnection, OpenDBCon, CloseDBCon, IsSkip, CheckSuspendThread and the deleted-data
    /// fields (tableName, tableDelModels, careColumnArray, careLen, properties) are not declared
    /// here, so they come from AbstractDataBase.
    /// </summary>
    public class WhatsAppDBDAL : AbstractDataBase, AndroidSqliteDAO.InterfaceBase.IDataBase
    {
        /// <summary>
        /// Collects each distinct chat _id read from chat_list; it is rebuilt on every chat-list
        /// read.
        /// </summary>
        private List<int> handleIdList;
        /// <summary>
        /// Filled by the live pass and extended by the deleted-data pass, so recovered messages
        /// land next to live ones in the same chat entries.
        /// </summary>
        public List<WAChatDALModel> WAChatItemList;

        /// <summary>
        /// Path and connection of the contact database; only MatchContactName and its helpers use
        /// them.
        /// </summary>
        private string imgDBPath = "";
        private SQLiteConnection imagedbConnection;

        #region 初始化数据库
        /// <summary>
        /// 初始化数据 
        /// </summary>
        /// <param name="backupPath">备份数据文件存放路径</param>
        /// <returns></returns>
        public bool InitNormalDataBase(string backupPath)
        {
            // Only the message database has to exist here. The contact database path is stored
            // unchecked, because OpenImageDBCon tests for that file when it is needed.
            dbPath = Path.Combine(backupPath,DataBaseKeyName.WHATSAPP_KEY_NAME);
            imgDBPath = Path.Combine(backupPath,DataBaseKeyName.WHATSAPPContact_KEY_NAME);
            if (string.IsNullOrEmpty(dbPath) || !File.Exists(dbPath))
                return false;

            return true;
        }
        #endregion
        #region 获取正常数据库数据
        public bool QueryDataBaseData()
        {
            // When the file can't be opened, the live pass is skipped, but the deleted-data pass
            // below still runs and the method still returns true.
            if (OpenDBCon(dbPath, true))
            {
                SysLog.LogMessager.WriteInfo("start get chat_list table.");
                //获取聊天列表
                GetChatListTable();
                // GetChatListTable must run before the member and message queries, because both of
                // them iterate the list it builds.
                if (WAChatItemList != null && WAChatItemList.Count > 0)
                {
                    SysLog.LogMessager.WriteInfo("ChatList count:" + WAChatItemList.Count.ToString());
                    // Skipping here closes the connection and returns without the deleted-data
                    // pass.
                    if (IsSkip)
                    {
                        CloseDBCon(true);
                        return false;
                    }
                    //查询群成员
                    QueryGroupMember(WAChatItemList);
                    //查询聊天记录
                    QueryMsgDetailList(WAChatItemList);
                }

                CloseDBCon(true);
            }
            //解析删除的聊天记录
            QueryDataBaseDelData();
            // The deleted-pass result and any errors logged by the helpers do not reach the
            // caller; only a skip yields false.
            return true;
        }

        /// <summary>
        /// 获取聊列表
        /// </summary>
        private void GetChatListTable()
        {
            try
            {
                // When chat_list is missing, WAChatItemList keeps its earlier value, which is null
                // on a first run; QueryDataBaseDelData creates the list later.
                if (CheckTableExist("chat_list"))
                {

                    handleIdList = new List<int>();
                    string sql = "";
                    // The command starts with empty text because CheckColumnExist reuses it and
                    // overwrites CommandText; the real query is assigned only after that probe.
                    using (SQLiteCommand cm = new SQLiteCommand(sql, dbConnection))
                    {
                        // Older schemas lack last_message_table_id, so both the SELECT and the
                        // read of that column depend on this flag.
                        bool isExist = CheckColumnExist(cm, "chat_list", "last_message_table_id");
                        if (isExist)
                        {
                            sql = "SELECT _id,key_remote_jid, subject, creation, sort_timestamp, last_message_table_id FROM chat_list order by sort_timestamp DESC";
                        }
                        else
                        {
                            sql = "SELECT _id,key_remote_jid, subject, creation, sort_timestamp FROM chat_list order by sort_timestamp DESC";
                        }
                        cm.CommandText = sql;
                        using (SQLiteDataReader sdr = cm.ExecuteReader())
                        {
                            // A fresh list replaces any earlier result each time this runs.
                            WAChatItemList = new List<WAChatDALModel>();
                            while (sdr.Read())
                            {
                                CheckSuspendThread();
                                if (IsSkip)
                                {
                                    // Breaking on a skip keeps the chats read so far in the list.
                                    break;
                                }

                                WAChatDALModel chat = new WAChatDALModel();
                                chat.Id = sdr["_id"] != DBNull.Value ? Convert.ToInt32(sdr["_id"]) : 0;
                                if (!handleIdList.Contains(chat.Id))
                                {
                                    handleIdList.Add(chat.Id);
                                }
                                chat.KeyRemoteJid = sdr["key_remote_jid"].ToString();
                                chat.Subject = sdr["subject"].ToString();
                                // One try covers both reads, so a failing last_message_table_id
                                // conversion also zeroes Creation and leaves LastMessageTableId at
                                // its default.
                                try
                                {
                                    if (isExist)
                                    {
                                        chat.LastMessageTableId = sdr["last_message_table_id"] != DBNull.Value ? Convert.ToInt32(sdr["last_message_table_id"]) : 0;
                                    }
                                    chat.Creation = sdr["creation"] != DBNull.Value ? Convert.ToInt64(sdr["creation"]) : 0;
                                }
                                catch
                                {
                                    chat.Creation = 0;
                                }
                                try
                                {
                                    chat.SortTimestamp = sdr["sort_timestamp"] != DBNull.Value ? Convert.ToInt64(sdr["sort_timestamp"]) : 0;
                                }
                                catch
                                {
                                    chat.SortTimestamp = 0;
                                }
                                WAChatItemList.Add(chat);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure ends the read, and chats added before it stay in WAChatItemList.
                SysLog.LogMessager.WriteInfo(string.Format("Message:{0},Stack:{1}",ex.Message,ex.StackTrace));
            }
        }
        /// <summary>
        /// 检查字段是否存在
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        private bool CheckColumnExist(SQLiteCommand sourceCmd, string tableName, string columnName)
        {
            // This is a substring match on the table's CREATE text in sqlite_master. It is true
            // whenever the column name appears anywhere in that statement, and false when no such
            // table row exists, because the scalar is then null.
            string sql = string.Format("select name from sqlite_master where name = '{0}' and sql like '%{1}%'",tableName,columnName);
            sourceCmd.CommandText = sql;
            if (sourceCmd.ExecuteScalar() == null)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 获取群成员
        /// </summary>
        /// <param name="SMSChatList"></param>
        private void QueryGroupMember(List<WAChatDALModel> SMSChatList)
        {
            SysLog.LogMessager.WriteInfo("QueryGroupMember method.get group detail.");
            if (SMSChatList != null && SMSChatList.Count > 0)
            {
                // Each chat has its own try, so a failing lookup is logged and the loop moves on.
                // A skip returns at once, which leaves later chats without members.
                foreach (WAChatDALModel chatModel in SMSChatList)
                {
                    CheckSuspendThread();
                    if (IsSkip)
                    {
                        return;
                    }
                    try
                    {
                        chatModel.GroupmemberlList = GetGroupMember(chatModel.KeyRemoteJid);
                    }
                    catch (Exception ex)
                    {
                        SysLog.LogMessager.WriteInfo(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                    }
                }
            }
        }
        /// <summary>
        /// 获取某一对话的群成员
        /// </summary>
        /// <param name="chatJid"></param>
        /// <returns></returns>
        private List<GroupMemberModel> GetGroupMember(string chatJid)
        {
            // Returns null when group_participants is missing or the chat has no rows, otherwise a
            // filled list, so GroupmemberlList can be null.
            List<GroupMemberModel> modelList = null;
            if (CheckTableExist("group_participants"))
            {
                using (SQLiteCommand cm = new SQLiteCommand("SELECT _id, gjid, jid, admin, sent_sender_key FROM group_participants WHERE gjid = @gjid", dbConnection))
                {
                    cm.Parameters.AddWithValue("@gjid", chatJid);
                    using (SQLiteDataReader sdr = cm.ExecuteReader())
                    {
                        if (sdr.HasRows)
                        {
                            modelList = new List<GroupMemberModel>();
                            while (sdr.Read())
                            {
                                GroupMemberModel model = new GroupMemberModel();
                                model.Id = sdr["_id"] != DBNull.Value ? Convert.ToInt32(sdr["_id"]) : 0;
                                model.IsAdmin = sdr["admin"] != DBNull.Value ? Convert.ToInt32(sdr["admin"]) : 0;
                                model.Gjid = sdr["gjid"].ToString();
                                model.MemberJid = sdr["jid"] != DBNull.Value ? sdr["jid"].ToString() : "";
                                modelList.Add(model);
                            }
                        }
                        else
                        {
                            return modelList;
                        }
                    }
                }
            }
            return modelList;
        }
        /// <summary>
        /// 获取查询列表聊天记录
        /// </summary>
        /// <param name="SMSChatList"></param>
        private void QueryMsgDetailList(List<WAChatDALModel> SMSChatList)
        {
            SysLog.LogMessager.WriteInfo("QueryMsgDetailList method.get messagechat detail.");
            if (SMSChatList != null && SMSChatList.Count > 0)
            {
                foreach (WAChatDALModel chatModel in SMSChatList)
                {
                    CheckSuspendThread();
                    if (IsSkip)
                    {
                        return;
                    }
                    try
                    {
                        chatModel.MsgModelList = GetChatsMessages(chatModel);

                    }
                    catch (Exception ex)
                    {
                        SysLog.LogMessager.WriteInfo(string.Format("StackTrace:{0}---Message:{1}",ex.StackTrace,ex.Message));
                    }
                }
            }
        }
        /// <summary>
        /// 获取某一对话的消息记录
        /// </summary>
        /// <param name="chatJid"></param>
        /// <returns></returns>
        private List<WAMessageModel> GetChatsMessages(WAChatDALModel chatJid)
        {
            // Null comes back only when the messages table is missing; a chat with no rows that
            // pass the filters gets an empty list.
            List<WAMessageModel> modelList = null;
            if (CheckTableExist("messages"))
            {
                // Rows come ordered by ascending timestamp, so each chat's list runs from oldest
                // to newest.
                using (SQLiteCommand cm = new SQLiteCommand(@"SELECT _id,key_remote_jid,key_from_me,key_id,status,data,timestamp,media_url,media_mime_type,media_wa_type,media_size,
                                      media_name,media_caption,media_hash,thumb_image,remote_resource FROM messages WHERE key_remote_jid = @jid order by timestamp", dbConnection))
                {
                    cm.Parameters.AddWithValue("@jid", chatJid.KeyRemoteJid);
                    using (SQLiteDataReader sdr = cm.ExecuteReader())
                    {
                        modelList = new List<WAMessageModel>();
                        while (sdr.Read())
                        {
                            WAMessageModel model = new WAMessageModel();
                            //移除撤回消息
                            int recall = sdr["status"] != DBNull.Value ? Convert.ToInt32(sdr["status"]) : 0;
                            // Rows with status 6 are dropped before any other field is read, so
                            // they can't supply the chat's last-message text either.
                            if (recall == 6)
                                continue;
                            model.Id = sdr["_id"] != DBNull.Value ? Convert.ToInt32(sdr["_id"]) : 0;
                            model.KeyRemoteJid = sdr["key_remote_jid"].ToString();
                            model.KeyId = sdr["key_id"].ToString();
                            model.IsFromMe = sdr["key_from_me"] != DBNull.Value ? Convert.ToInt32(sdr["key_from_me"]) : 0;
                            model.MsgText = sdr["data"] != DBNull.Value ? sdr["data"].ToString() : "";
                            //匹配对话的最后一条消息
                            if (model.Id == chatJid.LastMessageTableId)
                            {
                                chatJid.LastMsgText = model.MsgText;
                            }
                            model.MsgDate = sdr["timestamp"] != DBNull.Value ? Convert.ToInt64(sdr["timestamp"]) : 0;
                            model.MsgType = sdr["media_wa_type"] != DBNull.Value ? Convert.ToInt32(sdr["media_wa_type"]) : 0;
                            model.RemoteResource = sdr["remote_resource"] != DBNull.Value ? sdr["remote_resource"].ToString() : "";
                            model.MediaCaption = sdr["media_caption"] != DBNull.Value ? sdr["media_caption"].ToString() : "";
                            model.MediaName = sdr["media_name"] != DBNull.Value ? sdr["media_name"].ToString() : "";
                            model.MediaURL = sdr["media_url"] != DBNull.Value ? sdr["media_url"].ToString() : "";
                            object objthumb_image = sdr["thumb_image"];
                            // A row is kept when it has text or a non-zero media type. For
                            // example, empty data with media_wa_type 3 is kept, but empty data
                            // with type 0 is not.
                            if (!string.IsNullOrEmpty(model.MsgText) || model.MsgType != 0)
                            {
                                // Type 1 is Image in MessageTypeEnum. Only these rows get a
                                // thumbnail, at the cost of one extra query per message.
                                if (model.MsgType == 1)
                                {
                                    model.ThumbnailImg = GetMessageAttach(model.KeyId);
                                }
                                modelList.Add(model);
                            }
                        }
                    }
                }
            }
            else
            {
                return modelList;
            }
            return modelList;
        }
        /// <summary>
        /// 获取消息缩略图附件
        /// </summary>
        /// <param name="thumbnailJid"></param>
        /// <returns></returns>
        private byte[] GetMessageAttach(string thumbnailJid)
        {
            byte[] fileValue = null;
            if (CheckTableExist("message_thumbnails"))
            {
                using (SQLiteCommand cm = new SQLiteCommand("SELECT thumbnail FROM message_thumbnails WHERE key_id = @keyId", dbConnection))
                {
                    cm.Parameters.AddWithValue("@keyId", thumbnailJid);
                    using (SQLiteDataReader sdr = cm.ExecuteReader())
                    {
                        // If several rows share the key, the last one read wins. No row, or a
                        // value that is not a byte array, leaves null.
                        while (sdr.Read())
                        {

                           fileValue = sdr["thumbnail"] as byte[];
                        }
                    }
                }
            }
            else
            {
                return fileValue;
            }
            return fileValue;
        }
        /// <summary>
        /// 打开联系人数据库连接
        /// </summary>
        /// <returns></returns>
        private bool OpenImageDBCon()
        {
            bool returnVlue = false;
            // Returns false without touching imagedbConnection when the path is empty or the file
            // is missing.
            if (string.IsNullOrEmpty(imgDBPath))
                return false;
            if (!File.Exists(imgDBPath))
                return false;
            try
            {
                // Version=3 selects the SQLite 3 file format in System.Data.SQLite.
                imagedbConnection = new SQLiteConnection("Data Source=" + imgDBPath + ";Version=3;");
                imagedbConnection.Open();
                returnVlue = true;
            }
            catch
            {
                imagedbConnection.Dispose();
                imagedbConnection = null;
                returnVlue = false;
            }
            return returnVlue;
        }
        /// <summary>
        /// 关闭数据连接
        /// </summary>
        private void CloseImageDBCon()
        {
            // Does nothing when no connection was ever created.
            if (imagedbConnection != null)
            {
                imagedbConnection.Close();
                imagedbConnection.Dispose();
            }
        }
        /// <summary>
        /// 检查表是否存在
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private bool CheckImageTableExist(string tableName)
        {
            if (imagedbConnection == null)
            {
                return false;
            }
            bool IsBool = false;
            // The LIKE '%name%' pattern makes any table whose name contains the given text count,
            // not only an exact name.
            StringBuilder sbSql = new StringBuilder("SELECT tbl_name FROM sqlite_master WHERE type='table' and tbl_name like '%");
            sbSql.Append(tableName);
            sbSql.Append("%'");
            using (SQLiteCommand cmd = new SQLiteCommand(sbSql.ToString(), imagedbConnection))
            {
                if (cmd.ExecuteScalar() != null)
                {
                    IsBool = true;
                }
            }
            return IsBool;
        }
        /// <summary>
        /// 匹配联系人名称
        /// </summary>
        /// <returns></returns>
        public List<WhatsAppContalDAL> MatchContactName()
        {
            // Starts as an empty list and is returned as is when the file, the connection or
            // wa_contacts is unavailable, so the result is never null.
            List<WhatsAppContalDAL> modelList = new List<WhatsAppContalDAL>();
            if (OpenImageDBCon())
            {
                if (CheckImageTableExist("wa_contacts"))
                {
                    using (SQLiteCommand cm = new SQLiteCommand(string.Format(@"SELECT jid,status,number,display_name FROM wa_contacts WHERE is_whatsapp_user = 1"), imagedbConnection))
                    {
                        using (SQLiteDataReader sdr = cm.ExecuteReader())
                        {
                            while (sdr.Read())
                            {
                                WhatsAppContalDAL model = new WhatsAppContalDAL();
                                // jid and display_name call ToString directly, so a database NULL
                                // becomes an empty string.
                                model.Jid = sdr["jid"].ToString();
                                model.DisplayName = sdr["display_name"].ToString();
                                model.Status = sdr["status"] != DBNull.Value ? sdr["status"].ToString() : "";
                                model.Number = sdr["number"] != DBNull.Value ? sdr["number"].ToString() : "";
                                modelList.Add(model);
                            }
                        }
                    }
                }
                // Closing sits inside the if, so it runs only after a successful open.
                CloseImageDBCon();
            }
            return modelList;
        }
        #endregion

        #region 查询删除数据
        /// <summary>
        /// 获取删除数据
        /// </summary>
        /// <returns></returns>
        public bool QueryDataBaseDelData()
        {
            SysLog.LogMessager.WriteInfo("QueryDataBaseDelData method.start query whatsapp deleted datas.");
            Boolean isBool = false;
            // Recovered messages are filed into this list, which no chat_list may have made.
            if (WAChatItemList == null)
            {
                // Ensures the recovered messages below have a list to join even when the live pass
                // never built one.
                WAChatItemList = new List<WAChatDALModel>();
            }
            // The same DelDataSingleStand instance is fetched again inside GetResultJson through
            // CreateInstence.
            DelDataSingleStand dds = DelDataSingleStand.CreateInstence();
            // The connection stays open across QueryCareTableModel and the scan, and is closed
            // after both.
            if (OpenDBCon(dbPath,true))
            {
                //验证删除字段表是否存在
                if (QueryCareTableModel())
                {
                    //查询删除数据
                    isBool = dds.QueryDelData(dbPath, tableName, GetResultJson, careColumnArray, careLen, true);
                }
                CloseDBCon(true);
            }else 
            {
                // An unopened database gives false here, but QueryDataBaseData does not read this
                // result.
                return false;
            }
            return isBool;
           
        }

        /// <summary>
        /// Callback passed to QueryDelData. Its JSON maps each key to the recovered columns of one
        /// record, and each record becomes a WAMessageModel flagged as deleted.
        /// </summary>
        internal void GetResultJson(string jsonString)
        {
            if (string.IsNullOrEmpty(jsonString))
            {
                return;
            }
            DelDataSingleStand dds = DelDataSingleStand.CreateInstence();
            Dictionary<string, List<Column>> jsonDic = JsonSerializer.Parse<Dictionary<string, List<Column>>>(jsonString);
            if (jsonDic != null)
            {
                foreach (var keyStr in jsonDic.Keys)
                {
                    List<Column> columnList = jsonDic[keyStr];
                    if (columnList == null || columnList.Count == 0)
                        continue;
                    //是否中断处理
                    CheckSuspendThread();
                    // A skip stops the whole batch; records already filed stay in WAChatItemList.
                    if (IsSkip)
                    {
                        break;
                    }
                    //每条记录
                    WAMessageModel model = new WAMessageModel();
                    //标记为删除项
                    model.IsDeleted = true;
                    // For each wanted column from QueryCareTableModel, the recovered Column with
                    // the same index (Cid) is looked up; an absent column leaves its property at
                    // the default.
                    foreach (var item in tableDelModels)
                    {
                        Column column = columnList.Find(delegate(Column t)
                        {
                            return t.columnIndex == item.Cid;
                        });
                        if (column != null)
                        {
                            //转换字段值，获取其对应的类型
                            object value = null;
                            value = dds.ConvertColumnHexTextToObject(column);
                            if (value != null)
                            {
                                // The scan picks the first public instance property whose
                                // PropertyMapping name contains the column name in lower case. For
                                // example, the timestamp column fills MsgDate.
                                properties = model.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
                                foreach (PropertyInfo pro in properties)
                                {
                                    PropertyMappingAttribute[] customAttributes = pro.GetCustomAttributes(typeof(PropertyMappingAttribute), true) as PropertyMappingAttribute[];

                                    if (customAttributes != null && customAttributes.Count() > 0 && !string.IsNullOrEmpty(customAttributes[0].MatchName))
                                    {
                                        if ((!string.IsNullOrEmpty(customAttributes[0].MatchName) ? customAttributes[0].MatchName.ToLower() : "").Contains(item.Name.ToLower()))
                                        {
                                            try
                                            {
                                                //核对数据库数据类型与对应模型的类型是否一致
                                                if (dds.CheckPropertyTypeIsEqual(pro, value))
                                                {
                                                    //去除内容含有乱码数据，并且保证第一个字母就是字母（可能含有汉字）
                                                    if (pro.PropertyType.Name.ToLower() == "string")
                                                    {
                                                        value = CommonTool.FilterTextContent(value.ToString());
                                                    }
                                                    pro.SetValue(model, value, null);
                                                }
                                                // The loop breaks at the first matching property
                                                // whether or not a value was set, so a type mismatch
                                                // leaves the property at its default instead of
                                                // trying another one.
                                                break;
                                            }
                                            catch
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Records without message text are discarded, whatever else was recovered for
                    // them.
                    if (!string.IsNullOrEmpty(model.MsgText))
                    {
                        //添加到相应对话中
                        WAChatDALModel chatMode = WAChatItemList.Find(delegate(WAChatDALModel chat)
                        {
                            return chat.KeyRemoteJid == model.KeyRemoteJid;
                        });

                        if (chatMode == null)
                        {
                            // A chat with no live counterpart is flagged IsDeleted and takes its
                            // sort time from the first recovered message filed into it.
                            chatMode = new WAChatDALModel();
                            chatMode.IsDeleted = true;
                            chatMode.KeyRemoteJid = model.KeyRemoteJid;
                            chatMode.SortTimestamp = model.MsgDate;
                            chatMode.MsgModelList.Add(model);
                            WAChatItemList.Add(chatMode);
                        }
                        else
                        {
                            //去除重复记录
                            WAMessageModel smsModel = chatMode.MsgModelList.Find(delegate(WAMessageModel modelmenu)
                            {
                                // A recovered message equal in text and timestamp to one already
                                // in the chat is dropped. For example, "hi" at timestamp 1000 that
                                // was read live is not added a second time.
                                return modelmenu.MsgText == model.MsgText && modelmenu.MsgDate == model.MsgDate;
                            });
                            if (smsModel == null)
                            {
                                chatMode.MsgModelList.Add(model);
                            }
                        }
                    }
                }
            }
            // The logged count covers every chat in the list, live ones included.
            SysLog.LogMessager.WriteInfo("Get deleted WhatsApp Chat count:" + WAChatItemList.Count);
        }

        /// <summary>
        /// 根据不同胡数据库版本字段，构造对应满足条件的查询结构
        /// </summary>
        /// <returns></returns>
        public override bool QueryCareTableModel()
        {
            // isBool starts true and is cleared only when CreateCareColumn succeeds but
            // QueryTableColumnIndex finds none of the wanted columns.
            bool isBool = true;

            List<string> searchKyes = new List<string>();
            // These three columns go to CreateCareColumn to describe the messages rows the
            // deleted-data scan looks for.
            searchKyes.Add("key_remote_jid");
            searchKyes.Add("key_from_me");
            searchKyes.Add("data");//消息内容
            // tableName is shared state that QueryDataBaseDelData passes to the scan afterwards.
            tableName = "messages";
            //构造匹配删除数据字段
            if (CreateCareColumn(searchKyes))
            {
                List<string> showKeyList = new List<string>();
                // These six columns are the ones whose indexes GetResultJson maps back onto
                // WAMessageModel; any property outside this list stays unset on recovered
                // messages.
                showKeyList.Add("key_remote_jid");//需要读取出对应数值的字段
                showKeyList.Add("key_from_me");
                showKeyList.Add("data");
                showKeyList.Add("timestamp");
                showKeyList.Add("remote_resource");
                showKeyList.Add("media_wa_type");
                tableDelModels = QueryTableColumnIndex(showKeyList, tableName);
                if (tableDelModels == null || tableDelModels.Count == 0)
                {
                    isBool = false;
                }
            }

            return isBool;
        }
        #endregion
    }
}
