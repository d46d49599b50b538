/*
 * Recovers deleted call-log entries from an Android backup by scanning the calls table in
 * calllog.db, or in contacts2.db when calllog.db is missing. It tells DelDataSingleStand which
 * columns identify a row and receives recovered records back as JSON. Each record becomes a
 * CallHistoryDALModel through the PropertyMappingAttribute names on its properties, gets a
 * CallingType from its Type, and is appended to CallHistoryDelItemList. InitNormalDataBase must
 * run before QueryDataBaseDelData, since it sets dbPath.
 */
using AndroidSqliteDAO.InterfaceBase;
using AndroidSqliteDAO.Model;
using AndroidSqliteDAO.Model.InfomationModel;
using AndroidSqliteDAO.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ToolsHelper.SysLog;

namespace AndroidSqliteDAO.AndroidDataBaseDAl
{
    public class CallHistoryDBDAL : AbstractDataBase, IDataBase
    {
        /// <summary>
        /// Null until GetResultJson receives its first record. It is only ever appended to, so
        /// repeated scans accumulate.
        /// </summary>
        public List<CallHistoryDALModel> CallHistoryDelItemList;
        /// <summary>
        /// Set true when the fallback to contacts2.db is taken.
        /// </summary>
        private bool isGoogleVersion;

        public bool InitNormalDataBase(string backupPath)
        {
            this.dbPath = Path.Combine(backupPath, "calllog.db");
            if (!File.Exists(this.dbPath))
            {
                this.isGoogleVersion = true;
                this.dbPath = Path.Combine(backupPath, "contacts2.db");
            }
            // True only when the chosen file exists.
            return string.IsNullOrEmpty(this.dbPath) || !File.Exists(this.dbPath) ? false : true;
        }

        public bool QueryDataBaseDelData()
        {
            LogMessager.WriteInfo("QueryDataBaseDelData method.start query call deleted datas.");
            bool found = false;
            // The scan runs only if the calls table columns were found, and the result is whatever
            // QueryDelData returns.
            if (this.QueryCareTableModel())
                found = DelDataSingleStand.CreateInstence().QueryDelData(this.dbPath, this.tableName, new DelDataSingleStand.GetJson(this.GetResultJson), this.careColumnArray, this.careLen, true);
            return found;
        }

        public override bool QueryCareTableModel()
        {
            bool found = true;
            if (this.OpenDBCon(this.dbPath, true))
            {
                try
                {
                    // date and type become the key columns whose cids go to the scanner as
                    // careColumnArray and careLen. The eight names below are the columns mapped
                    // onto model properties.
                    this.tableName = "calls";
                    List<string> modelList = new List<string>();
                    modelList.Add("date");
                    modelList.Add("type");
                    List<TableModel> keyColumns = this.QueryTableColumnIndex(modelList, this.tableName);
                    if (keyColumns == null || keyColumns.Count == 0)
                        found = false;
                    if (found)
                    {
                        List<int> keyColumnIds = new List<int>();
                        foreach (TableModel tableModel in keyColumns)
                            keyColumnIds.Add(tableModel.Cid);
                        this.careColumnArray = keyColumnIds.ToArray();
                        this.careLen = keyColumnIds.Count;
                        List<string> mappedColumnNames = new List<string>();
                        mappedColumnNames.Add("number");
                        mappedColumnNames.Add("date");
                        mappedColumnNames.Add("duration");
                        mappedColumnNames.Add("type");
                        mappedColumnNames.Add("name");
                        mappedColumnNames.Add("city_id");
                        mappedColumnNames.Add("countryiso");
                        mappedColumnNames.Add("geocoded_location");
                        this.tableDelModels = this.QueryTableColumnIndex(mappedColumnNames, this.tableName);
                        if (this.tableDelModels == null || this.tableDelModels.Count == 0)
                            found = false;
                    }
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Message:" + ex.ToString());
                }
                this.CloseDBCon(true);
                // A failure after the key columns were found is only logged, so found can still be
                // true.
                return found;
            }
            return false;
        }

        /// <summary>
        /// Callback invoked by the scanner. Each dictionary entry is one recovered row, given as
        /// Column values that each carry a column index.
        /// </summary>
        internal void GetResultJson(string jsonString)
        {
            if (string.IsNullOrEmpty(jsonString))
                return;
            Dictionary<string, List<Column>> dictionary = JsonSerializer.Parse<Dictionary<string, List<Column>>>(jsonString);
            if (dictionary == null)
                return;
            if (this.CallHistoryDelItemList == null)
                this.CallHistoryDelItemList = new List<CallHistoryDALModel>();
            DelDataSingleStand scanner = DelDataSingleStand.CreateInstence();
            foreach (string key in dictionary.Keys)
            {
                List<Column> columnList = dictionary[key];
                if (columnList != null && columnList.Count != 0)
                {
                    this.CheckSuspendThread();
                    if (this.IsSkip)
                        break;
                    // A failure on one record is logged and skips only that record.
                    try
                    {
                        CallHistoryDALModel instance = new CallHistoryDALModel();
                        // Each mapped column's value is decoded and assigned to the first property
                        // whose MatchName contains the column name, ignoring case. "name" is
                        // matched as a substring, so it fits any MatchName containing "name".
                        foreach (TableModel item in this.tableDelModels)
                        {
                            Column matchedColumn = columnList.Find(t => t.columnIndex == item.Cid);
                            if (matchedColumn != null)
                            {
                                object propertyValue = scanner.ConvertColumnHexTextToObject(matchedColumn);
                                if (propertyValue != null)
                                {
                                    this.CheckSuspendThread();
                                    if (this.IsSkip)
                                        break;
                                    this.properties = instance.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                                    foreach (PropertyInfo propertyInfo in this.properties)
                                    {
                                        PropertyMappingAttribute[] customAttributes = (PropertyMappingAttribute[])propertyInfo.GetCustomAttributes(typeof(PropertyMappingAttribute), true);
                                        if (customAttributes != null && customAttributes.Length != 0 && (!string.IsNullOrEmpty(customAttributes[0].MatchName) && customAttributes[0].MatchName.ToLower().Contains(item.Name.ToLower())))
                                        {
                                            try
                                            {
                                                // A type mismatch or a failed SetValue drops the
                                                // value without trying other properties.
                                                if (scanner.CheckPropertyTypeIsEqual(propertyInfo, propertyValue))
                                                {
                                                    if (propertyInfo.PropertyType.Name.ToLower() == "string")
                                                        propertyValue = CommonTool.FilterTextContent(propertyValue.ToString());
                                                    propertyInfo.SetValue(instance, propertyValue);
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
                                else
                                    continue;
                            }
                        }
                        this.GetCallingHistroyFlags(instance);
                        // When no name was mapped, the Address value is used instead; for example,
                        // an empty Name and an Address of "555" give a Name of "555".
                        if (string.IsNullOrEmpty(instance.Name))
                            instance.Name = instance.Address;
                        this.CallHistoryDelItemList.Add(instance);
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo("Get contact object failed.Message:" + ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Maps the stored call type to CallingFlags; any other Type leaves CallingType unchanged.
        /// </summary>
        private void GetCallingHistroyFlags(CallHistoryDALModel callItem)
        {
            switch (callItem.Type)
            {
                case CallingHistoryType.INCOMING_TYPE:
                    callItem.CallingType = CallingFlags.IncomingCall;
                    break;
                case CallingHistoryType.OUTGOING_TYPE:
                    callItem.CallingType = CallingFlags.OutgoingCall;
                    break;
                case CallingHistoryType.MISSED_TYPE:
                    callItem.CallingType = CallingFlags.MissedCall;
                    break;
                case CallingHistoryType.VOICEMAIL_TYPE:
                    callItem.CallingType = CallingFlags.VoiceCall;
                    break;
                case CallingHistoryType.REJECTED_TYPE:
                    callItem.CallingType = CallingFlags.CanceledCall;
                    break;
                case CallingHistoryType.BLOCKED_TYPE:
                    callItem.CallingType = CallingFlags.CallBlock;
                    break;
            }
        }
    }
}
