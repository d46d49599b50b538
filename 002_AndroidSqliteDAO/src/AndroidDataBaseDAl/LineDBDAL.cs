using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using System.IO;
using ToolsHelper.SysLog;
using AndroidSqliteDAO.Model.InfomationModel;
using AndroidSqliteDAO.Model;
using AndroidSqliteDAO.Utility;
using System.Reflection;

namespace AndroidSqliteDAO.AndroidDataBaseDAl
{
    public class LineDBDAL : AbstractDataBase, InterfaceBase.IDataBase
    {
        public List<LineChatDALModel> LineChatItemList;

        #region Java database

        /// <summary>
        /// 初始化普通数据库
        /// </summary>
        /// <param name="backupPath"></param>
        /// <returns></returns>
        public bool InitNormalDataBase(string backupPath)
        {
            dbPath = Path.Combine(backupPath, "naver_line");

            // dbPath comes from Path.Combine and is never empty here, so only the existence check
            // decides the result.
            if (string.IsNullOrEmpty(dbPath) || !File.Exists(dbPath))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 查询数据库数据
        /// </summary>
        /// <returns></returns>
        public bool QueryDataBaseData()
        {
            //不管糙库还是非糙库,都要查询一次已删除数据!
            if (OpenDBCon(dbPath, true))
            {
                LogMessager.WriteInfo("start get chat table.");
                GetChatListTable();

                // Message history is loaded only when at least one chat was read; contact names
                // are matched either way.
                if (LineChatItemList != null && LineChatItemList.Count > 0)
                {
                    LogMessager.WriteInfo("ChatList count:" + LineChatItemList.Count.ToString());
                    // Skipping here returns before contacts are matched, the connection is closed
                    // and deleted data is queried.
                    if (IsSkip)
                    {
                        return false;
                    }
                    QueryMsgDetailList(LineChatItemList);
                }

                MatchContactName();
                CloseDBCon(true);
            }
            //在一定情况下查询已删除数据(非糙库,糙库)
            QueryDataBaseDelData();
            return true;
        }

        /// <summary>
        /// 获取chat表中的聊天列表
        /// </summary>
        private void GetChatListTable()
        {
            if (CheckTableExist("chat"))
            {
                using (SQLiteCommand cmd = new SQLiteCommand("SELECT chat_id,owner_mid, last_message, last_created_time,type FROM chat order by last_created_time DESC", dbConnection))
                {
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        // The list is replaced on each call, and a skip mid-read leaves only the
                        // chats read so far.
                        LineChatItemList = new List<LineChatDALModel>();
                        while (reader.Read())
                        {
                            CheckSuspendThread();
                            if (IsSkip)
                            {
                                // Returning here leaves the reader and command disposed by their
                                // using blocks.
                                return;
                            }

                            LineChatDALModel item = new LineChatDALModel();
                            item.ChatId = reader["chat_id"].ToString();
                            item.OwnerMid = reader["owner_mid"].ToString();
                            item.LastMsgText = reader["last_message"].ToString();
                            try
                            {
                                item.LastCreatedTime = reader["last_created_time"].ToString();
                            }
                            catch
                            {
                            }
                            // A null type becomes 0, which is neither one-to-one nor group and
                            // gets no members or name.
                            item.Type = reader["type"] != DBNull.Value ? Convert.ToInt32(reader["type"]) : 0;

                            //如果是群聊则获取群成员
                            if (item.Type == 2)
                            {
                                // A member query is issued per group chat while the chat reader is
                                // still open on the same connection.
                                item.GroupmemberlList = GetGroupMember(item.ChatId);
                            }

                            LineChatItemList.Add(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取群组聊天的成员
        /// </summary>
        /// <param name="chatid"></param>
        private List<LineChatMemberModel> GetGroupMember(string chatid)
        {
            // Null, not an empty list, is returned when the table is missing or the chat has no
            // members.
            List<LineChatMemberModel> memberList = null;

            if (CheckTableExist("chat_member"))
            {
                using (SQLiteCommand cmd = new SQLiteCommand("SELECT chat_id, mid, created_time FROM chat_member WHERE chat_id = @chatId", dbConnection))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@chatId", chatid));
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            memberList = new List<LineChatMemberModel>();
                            while (reader.Read())
                            {
                                LineChatMemberModel item = new LineChatMemberModel();
                                item.ChatId = reader["chat_id"].ToString();
                                item.MId = reader["mid"] != DBNull.Value ? reader["mid"].ToString() : "";
                                memberList.Add(item);
                            }
                        }
                    }
                }
            }

            return memberList;
        }

        /// <summary>
        /// 查询消息详情列表
        /// </summary>
        /// <param name="lineChatList"></param>
        private void QueryMsgDetailList(List<LineChatDALModel> lineChatList)
        {
            LogMessager.WriteInfo("QueryMsgDetailList method.get linechat detail.");
            if (lineChatList != null && lineChatList.Count > 0)
            {
                foreach (LineChatDALModel item in lineChatList)
                {
                    CheckSuspendThread();
                    if (IsSkip)
                    {
                        return;
                    }
                    string chatId = item.ChatId;
                    try
                    {
                        // A failure on one chat is logged and leaves that chat's MsgModelList
                        // unchanged, so the remaining chats are still read.
                        item.MsgModelList = GetChatsMessages(chatId);
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                    }
                }
            }
        }

        /// <summary>
        /// 获取聊天记录
        /// </summary>
        /// <param name="chatJid"></param>
        /// <returns></returns>
        private List<LineMessageModel> GetChatsMessages(string chatJid)
        {
            List<LineMessageModel> messageList = null;

            if (CheckTableExist("chat_history"))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(@"SELECT id,type,chat_id,from_mid,content,created_time,delivered_time,location_name,location_address,attachement_image,attachement_type,
                                      attachement_local_uri FROM chat_history WHERE chat_id = @chatId  order by created_time", dbConnection))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@chatId", chatJid));
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        // The list is created before the loop, so a chat with no history rows gets
                        // an empty list; it stays null only when chat_history does not exist.
                        messageList = new List<LineMessageModel>();
                        while (reader.Read())
                        {
                            #region 属性赋值

                            LineMessageModel item = new LineMessageModel();
                            int type = reader["type"] != DBNull.Value ? Convert.ToInt32(reader["type"]) : 0;
                            // Rows of type 9 are dropped entirely and never appear in the message
                            // list.
                            if (type != 9)
                            {
                                item.Id = reader["id"] != DBNull.Value ? Convert.ToInt32(reader["id"]) : 0;
                                item.ChatId = reader["chat_id"].ToString();
                                item.FromMid = reader["from_mid"] != DBNull.Value ? reader["from_mid"].ToString() : "";
                                item.MsgText = reader["content"] != DBNull.Value ? reader["content"].ToString() : "";

                                string msgDate = reader["created_time"] != DBNull.Value ? reader["created_time"].ToString() : "";
                                // When created_time is 14 or more characters, delivered_time is
                                // used instead; shorter created_time values are kept as they are.
                                // A null created_time gives an empty string, which stays empty.
                                if (msgDate.Length >= 14)
                                {
                                    msgDate = reader["delivered_time"] != DBNull.Value ? reader["delivered_time"].ToString() : "";
                                }
                                item.MsgDate = msgDate;

                                item.LocationName = reader["location_name"] != DBNull.Value ? reader["location_name"].ToString() : "";
                                item.LocationAddress = reader["location_address"] != DBNull.Value ? reader["location_address"].ToString() : "";
                                item.IsAttachementImage = reader["attachement_image"] != DBNull.Value ? Convert.ToInt32(reader["attachement_image"]) : 0;
                                item.MsgType = reader["attachement_type"] != DBNull.Value ? Convert.ToInt32(reader["attachement_type"]) : 0;
                                item.AttachementLocalUri = reader["attachement_local_uri"] != DBNull.Value ? reader["attachement_local_uri"].ToString() : "";

                                messageList.Add(item);
                            }
                            #endregion 属性赋值
                        }
                    }
                }
            }

            return messageList;
        }

        /// <summary>
        /// 匹配联系人的昵称
        /// </summary>
        private void MatchContactName()
        {
            if (CheckTableExist("contacts"))
            {
                foreach (LineChatDALModel item in LineChatItemList)
                {
                    //查询循环一次
                    string sql = "";
                    List<SQLiteParameter> parameters = new List<SQLiteParameter>();
                    // GroupmemberlList is null for any chat whose Type is not 2 or whose group has
                    // no chat_member rows, because GetGroupMember returns null in those cases;
                    // reading Count here then throws.
                    if (item.GroupmemberlList.Count > 0)
                    {
                        StringBuilder builder = new StringBuilder();
                        foreach (LineChatMemberModel subItem in item.GroupmemberlList)
                        {
                            // One parameter per member (@mid0, @mid1, ...) keeps the IN list
                            // parameterised instead of splicing member ids into the SQL text.
                            string paramName = "@mid" + parameters.Count;
                            parameters.Add(new SQLiteParameter(paramName, subItem.MId));
                            builder.Append(paramName);
                            builder.Append(",");
                        }

                        // Strips the trailing comma left by the loop; with at least one member the
                        // comma always exists.
                        string sqlMid = builder.ToString().Substring(0, builder.ToString().LastIndexOf(",")); ;
                        sql = string.Format("SELECT m_id,name,server_name,addressbook_name,picture_path FROM contacts WHERE m_id in ({0})", sqlMid);
                    }
                    else
                    {
                        // For a one-to-one chat the chat id itself is looked up as a contact m_id.
                        sql = "SELECT m_id,name,server_name,addressbook_name,picture_path FROM contacts WHERE m_id = @chatId";
                        parameters.Add(new SQLiteParameter("@chatId", item.ChatId));
                    }

                    using (SQLiteCommand cmd = new SQLiteCommand(sql, dbConnection))
                    {
                        cmd.Parameters.AddRange(parameters.ToArray());
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                LineContactModel contact = new LineContactModel();
                                string mId = reader["m_id"].ToString();
                                contact.Name = reader["name"].ToString();
                                contact.ServerName = reader["server_name"] != DBNull.Value ? reader["server_name"].ToString() : "";
                                contact.AddressbookName = reader["addressbook_name"] != DBNull.Value ? reader["addressbook_name"].ToString() : "";
                                contact.PicturePath = reader["picture_path"] != DBNull.Value ? reader["picture_path"].ToString() : "";

                                // Chats of type 1 take the last matching contact row if several
                                // come back; chats of any other type except 2 get no name here.
                                if (item.Type == 1)
                                {
                                    //如果是单聊
                                    item.ContactMember = contact;
                                    item.ContactNames = contact.Name;
                                }
                                else if (item.Type == 2)
                                {
                                    //如果是群聊
                                    LineChatMemberModel groupMemberModel = item.GroupmemberlList.Find(member => member.MId == mId);
                                    if (groupMemberModel != null)
                                    {
                                        groupMemberModel.ContactMember = contact;
                                    }
                                }
                            }
                        }
                    }

                    #region 设置聊天对象名字

                    //群聊则拼装
                    if (item.Type == 2)
                    {
                        StringBuilder namesBuilder = new StringBuilder();
                        foreach (LineChatMemberModel mem in item.GroupmemberlList)
                        {
                            if (mem.ContactMember != null)
                            {
                                namesBuilder.Append(mem.ContactMember.Name);
                                namesBuilder.Append(",");
                            }
                        }

                        string namesText = namesBuilder.ToString();
                        int lastComma = namesText.LastIndexOf(",");
                        // With no named members there is no comma and the text stays empty, so the
                        // result is just the count, e.g. "(3)".
                        string names = lastComma >= 0 ? namesText.Substring(0, lastComma) : namesText;
                        StringBuilder nameBuilder = new StringBuilder();
                        nameBuilder.Append(names);
                        nameBuilder.Append("(");
                        // With an empty OwnerMid one is added to the member count, so three member
                        // rows show as "(4)"; otherwise they show as "(3)".
                        if (string.IsNullOrEmpty(item.OwnerMid))
                        {
                            nameBuilder.Append(item.GroupmemberlList.Count + 1);
                        }
                        else
                        {
                            nameBuilder.Append(item.GroupmemberlList.Count);
                        }
                        nameBuilder.Append(")");
                        item.ContactNames = nameBuilder.ToString();
                    }

                    #endregion 设置聊天对象名字
                }
            }
        }
        #endregion

        #region 查询已经删除数据(如果数据表存在草库记录则再做查询)

        /// <summary>
        /// 查询已删除数据
        /// </summary>
        /// <returns></returns>
        public bool QueryDataBaseDelData()
        {
            LogMessager.WriteInfo("QueryDataBaseDelData method.start query line deleted datas.");
            // Stays false when the deleted-data column model cannot be built, even though the
            // connection opened.
            bool result = false;
            //执行结果默认false!
            DelDataSingleStand delData = DelDataSingleStand.CreateInstence();
            if (OpenDBCon(dbPath, true))
            {
                //检查是否是糙库,如果是则只查询草库(否则展示的是定位的json,为lat,lng,但是我们只要chat里面的有数据就展示)
                if (QueryCareTableModel())
                {
                    // Recovered rows are handed back through GetResultJson, which merges them into
                    // LineChatItemList.
                    result = delData.QueryDelData(dbPath, tableName, GetResultJson, careColumnArray, careLen, true);
                }

                CloseDBCon(true);
            }
            else
            {
                return false;
            }
            return result;
        }

        /// <summary>
        /// 处理返回的json数据
        /// </summary>
        /// <param name="jsonString"></param>
        internal void GetResultJson(string jsonString)
        {
            // A null or empty payload adds nothing.
            if (string.IsNullOrEmpty(jsonString))
            {
                return;
            }

            DelDataSingleStand delData = DelDataSingleStand.CreateInstence();

            Dictionary<string, List<Column>> dict = Utility.JsonSerializer.Parse<Dictionary<string, List<Column>>>(jsonString);
            if (dict != null)
            {
                foreach (string keyIndex in dict.Keys)
                {
                    List<Column> columns = dict[keyIndex];
                    // Rows with no decoded columns are skipped before the pause and skip check.
                    if (columns == null || columns.Count == 0)
                    {
                        continue;
                    }

                    CheckSuspendThread();
                    if (IsSkip)
                    {
                        break;
                    }

                    LineMessageModel model = new LineMessageModel();
                    model.IsDeleted = true;

                    #region 根据列的信息转换为我们想要的对象
                    foreach (TableModel item in tableDelModels)
                    {
                        // Columns are matched by their index in the table, so tableDelModels must
                        // come from the same table the deleted rows were read from.
                        Column findModel = columns.Find(t => t.columnIndex == item.Cid);
                        if (findModel != null)
                        {
                            object propertyValue = null;
                            propertyValue = delData.ConvertColumnHexTextToObject(findModel);

                            if (propertyValue != null)
                            {
                                #region 通过反射赋值
                                // The property list is stored in the shared field and rebuilt for
                                // every column of every recovered row.
                                properties = model.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                                foreach (PropertyInfo propertyInfo in properties)
                                {
                                    PropertyMappingAttribute[] propMapp = (PropertyMappingAttribute[])propertyInfo.GetCustomAttributes(typeof(PropertyMappingAttribute), true);
                                    if (propMapp != null && propMapp.Count() != 0 && !string.IsNullOrEmpty(propMapp[0].MatchName))
                                    {
                                        string list = propMapp[0].MatchName;//这个是从json取出来的列的名称
                                        string listLower = string.IsNullOrEmpty(list) ? "" : list.ToLower();
                                        // Matching is by substring of the lower-cased mapping
                                        // name, so a column name that appears inside several
                                        // mapping names is assigned to the first such property
                                        // only, because of the break below.
                                        if (listLower.Contains(item.Name.ToLower()))
                                        {
                                            try
                                            {
                                                //挨个判断表中的指定列的列名,类型是否和联系人对象的属性一样,一样则赋值
                                                if (delData.CheckPropertyTypeIsEqual(propertyInfo, propertyValue))
                                                {
                                                    if (propertyInfo.PropertyType.Name.ToLower() == "string")
                                                    {
                                                        // String values are filtered before assignment;
                                                        // other types are set unchanged.
                                                        propertyValue = CommonTool.FilterTextContent(propertyValue.ToString());
                                                    }
                                                    propertyInfo.SetValue(model, propertyValue, null);
                                                }
                                                // Stops at the first property whose mapping name
                                                // matches, whether or not the type check passed or
                                                // the assignment threw.
                                                break;
                                            }
                                            catch
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                                #endregion 通过反射赋值
                            }

                        }
                    }
                    #endregion 属性赋值

                    // Recovered rows without text are discarded, so deleted attachments or
                    // location messages with empty content are not reported.
                    if (!string.IsNullOrEmpty(model.MsgText))
                    {
                        // LineChatItemList must already exist here; it is only created by
                        // GetChatListTable when the chat table exists.
                        LineChatDALModel lineChatModel = LineChatItemList.Find(chat => chat.ChatId == model.ChatId);
                        if (lineChatModel == null)
                        {
                            lineChatModel = new LineChatDALModel();
                            lineChatModel.IsDeleted = true;
                            // A chat recreated only from deleted rows is always treated as a
                            // one-to-one chat, and its time is taken from the first recovered
                            // message.
                            lineChatModel.Type = 1;
                            lineChatModel.ChatId = model.ChatId;
                            lineChatModel.LastCreatedTime = model.MsgDate;

                            lineChatModel.MsgModelList.Add(model);
                            LineChatItemList.Add(lineChatModel);
                        }
                        else
                        {
                            //如果没有找到相同的,如果存在之前的大库草库有重复数据也不算进去
                            LineMessageModel oldMessage = lineChatModel.MsgModelList.Find(smsModel => smsModel.MsgText == model.MsgText && smsModel.MsgDate == model.MsgDate);

                            if (oldMessage == null)
                            {
                                lineChatModel.MsgModelList.Add(model);
                            }
                        }
                    }
                }
            }
            LogMessager.WriteInfo("Get deleted WhatsApp Chat count:" + LineChatItemList.Count);
        }

        public override bool QueryCareTableModel()
        {
            // Defaults to true, so when the marker columns cannot be created, deleted data is
            // still queried with whatever tableDelModels already holds.
            bool result = true;

            //1,查询草库主键是否存在,草库与大库的列类型(类型不同可能还要具体问题具体分析,到底是草库还是大库的问题,最坏的打算: 有草库就用草库,没有草库就用大库!)
            //草库标示列
            List<string> careColumnNames = new List<string>();
            // chat_id and created_time are the columns used to recognise deleted chat_history
            // rows.
            careColumnNames.Add("chat_id");
            careColumnNames.Add("created_time");

            tableName = "chat_history";
            if (CreateCareColumn(careColumnNames))
            {
                //初始化chat_history表
                List<string> columnNames = new List<string>();
                columnNames.Add("chat_id");
                columnNames.Add("from_mid");
                columnNames.Add("content");
                columnNames.Add("created_time");
                columnNames.Add("attachement_type");

                // Only these five columns can be recovered; id, delivered_time and the location
                // fields are never filled for deleted messages.
                tableDelModels = QueryTableColumnIndex(columnNames, tableName);
                if (tableDelModels == null || tableDelModels.Count == 0)
                {
                    result = false;
                }
            }

            return result;
        }

        #endregion

    }
}
