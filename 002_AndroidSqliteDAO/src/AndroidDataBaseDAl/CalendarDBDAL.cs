/*
 * Finds calendar events in the Android calendar.db backup that DelDataSingleStand recovers from
 * the Events table, turns each recovered record into a CalendarDALModel, and then also reads the
 * live Events rows into the same list. InitNormalDataBase must run first because it sets dbPath.
 * QueryDataBaseDelData then calls QueryCareTableModel, which opens the database, loads the
 * Calendars lookup and picks the Events columns before the key column ids are handed to the
 * scanner. The scanner calls GetResultJson back with JSON records. These are mapped onto model
 * properties by PropertyMappingAttribute names and linked to their Calendars entry by calendar id.
 */
using AndroidSqliteDAO.InterfaceBase;
using AndroidSqliteDAO.Model;
using AndroidSqliteDAO.Model.InfomationModel;
using AndroidSqliteDAO.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using ToolsHelper.SysLog;

namespace AndroidSqliteDAO.AndroidDataBaseDAl
{
    public class CalendarDBDAL : AbstractDataBase, IDataBase
    {
        /// <summary>
        /// Results list, null until a record is recovered or an Events row is read. GetResultJson
        /// and QueryCalendarData fill it and nothing here clears it, so repeated calls keep adding
        /// to it.
        /// </summary>
        public List<CalendarDALModel> CalendarDelItemList;
        /// <summary>
        /// Calendars rows loaded by GetCalendarTableObject and searched by Id to set each record's
        /// CalendarType.
        /// </summary>
        private List<Calendars> calendarList;

        public bool InitNormalDataBase(string backupPath)
        {
            this.dbPath = Path.Combine(backupPath, "calendar.db");
            // True only when calendar.db exists in the backup folder.
            return !string.IsNullOrEmpty(this.dbPath) && File.Exists(this.dbPath);
        }

        /// <summary>
        /// Runs the recovery scan only when QueryCareTableModel found the needed columns, then
        /// merges in the live events. The result depends on the list being non-empty, not on what
        /// QueryDelData returns.
        /// </summary>
        public bool QueryDataBaseDelData()
        {
            LogMessager.WriteInfo("QueryDataBaseDelData method.start query calendar deleted datas.");
            if (this.QueryCareTableModel())
                DelDataSingleStand.CreateInstence().QueryDelData(this.dbPath, this.tableName, new DelDataSingleStand.GetJson(this.GetResultJson), this.careColumnArray, this.careLen, true);
            // Runs even when the column lookup failed, so live Events rows can still fill the
            // list.
            this.QueryCalendarData();
            return this.CalendarDelItemList != null && this.CalendarDelItemList.Count > 0;
        }

        /// <summary>
        /// Reads every Events row and adds it unless a record with the same title and start time is
        /// already in the list. For example, a recovered record titled "A" with start 1000 blocks a
        /// live row "A"/1000, while a row "A"/2000 is added.
        /// </summary>
        private void QueryCalendarData()
        {
            try
            {
                string cmdText = "select title,description,calendar_id,dtstart,dtend from Events";
                if (this.OpenDBCon(this.dbPath, true))
                {
                    using (SQLiteCommand dbCommand = new SQLiteCommand(cmdText, this.dbConnection))
                    {
                        using (SQLiteDataReader sqLiteDataReader = dbCommand.ExecuteReader())
                        {
                            while (sqLiteDataReader.Read())
                            {
                                // NULL text columns become empty strings and NULL numbers become
                                // 0. dtstart and dtend go through long.Parse, so a non-numeric
                                // value throws, and the catch below ends the whole read.
                                string title = sqLiteDataReader["title"] != DBNull.Value ? sqLiteDataReader["title"].ToString() : "";
                                string description = sqLiteDataReader["description"] != DBNull.Value ? sqLiteDataReader["description"].ToString() : "";
                                int calendarId = sqLiteDataReader["calendar_id"] != DBNull.Value ? Convert.ToInt32(sqLiteDataReader["calendar_id"]) : 0;
                                long startTime = sqLiteDataReader["dtstart"] != DBNull.Value ? long.Parse(sqLiteDataReader["dtstart"].ToString()) : 0L;
                                long endTime = sqLiteDataReader["dtend"] != DBNull.Value ? long.Parse(sqLiteDataReader["dtend"].ToString()) : 0L;
                                // A null or empty list is replaced by a fresh list holding this
                                // row, so later rows take the duplicate check.
                                if (this.CalendarDelItemList != null && this.CalendarDelItemList.Count > 0)
                                {
                                    if (this.CalendarDelItemList.Find(c =>
                                    {
                                        if (!(c.Summary == title))
                                            return false;
                                        return c.StartTime == startTime;
                                    }) == null)
                                      this.CalendarDelItemList.Add(new CalendarDALModel()
                                      {
                                            Summary = title,
                                            Description = description,
                                            CalendarId = calendarId,
                                            StartTime = startTime,
                                            EndTime = endTime
                                      });
                                }
                                else
                                {
                                    this.CalendarDelItemList = new List<CalendarDALModel>();
                                    this.CalendarDelItemList.Add(new CalendarDALModel()
                                    {
                                        Summary = title,
                                        Description = description,
                                        CalendarId = calendarId,
                                        StartTime = startTime,
                                        EndTime = endTime
                                    });
                                }
                            }
                        }
                    }
                    this.CloseDBCon(true);
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Query calendar data exception:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns false when the connection cannot open or no key column is found. Otherwise it
        /// sets tableName, careColumnArray and careLen, which hold the cids of calendar_id and
        /// dtstart that the scanner uses, and tableDelModels, the columns mapped onto model
        /// properties.
        /// </summary>
        public override bool QueryCareTableModel()
        {
            bool found = true;
            if (this.OpenDBCon(this.dbPath, true))
            {
                // Called here because it needs the connection just opened; the queries below reuse
                // that same connection.
                this.GetCalendarTableObject();
                try
                {
                    this.tableName = "Events";
                    List<string> modelList = new List<string>();
                    modelList.Add("calendar_id");
                    modelList.Add("dtstart");
                    List<TableModel> keyColumns = this.QueryTableColumnIndex(modelList, this.tableName);
                    if (keyColumns == null || keyColumns.Count == 0)
                        found = false;
                    if (found)
                    {
                        List<int> keyColumnIds = new List<int>();
                        foreach (TableModel tableModel in keyColumns)
                            keyColumnIds.Add(tableModel.Cid);
                        // careLen is kept equal to the array length because both are passed to
                        // QueryDelData together.
                        this.careColumnArray = keyColumnIds.ToArray();
                        this.careLen = keyColumnIds.Count;
                        List<string> mappedColumnNames = new List<string>();
                        mappedColumnNames.Add("title");
                        mappedColumnNames.Add("description");
                        mappedColumnNames.Add("calendar_id");
                        mappedColumnNames.Add("allDay");
                        mappedColumnNames.Add("dtstart");
                        mappedColumnNames.Add("dtend");
                        this.tableDelModels = this.QueryTableColumnIndex(mappedColumnNames, this.tableName);
                        if (this.tableDelModels == null || this.tableDelModels.Count == 0)
                            found = false;
                    }
                }
                catch (Exception ex)
                {
                    // An exception leaves found as it was, so a failure after the key columns were
                    // found still returns true.
                    LogMessager.WriteInfo("Message:" + ex.ToString());
                }
                this.CloseDBCon(true);
                return found;
            }
            return false;
        }

        /// <summary>
        /// Callback for DelDataSingleStand. Each dictionary entry is one recovered record, a list
        /// of Column values keyed by column index. Empty entries are skipped, and each of the rest
        /// becomes one CalendarDALModel appended to CalendarDelItemList.
        /// </summary>
        internal void GetResultJson(string jsonString)
        {
            if (string.IsNullOrEmpty(jsonString))
                return;
            DelDataSingleStand scanner = DelDataSingleStand.CreateInstence();
            Dictionary<string, List<Column>> dictionary = JsonSerializer.Parse<Dictionary<string, List<Column>>>(jsonString);
            if (dictionary == null)
                return;
            if (this.CalendarDelItemList == null)
                this.CalendarDelItemList = new List<CalendarDALModel>();
            // Takes the cid of calendar_id, or -1 when it is absent, in which case the check below
            // is skipped.
            TableModel calendarIdColumn = this.tableDelModels.Find(t => t.Name.ToLower() == "calendar_id");
            int skipColumnIndex = -1;
            if (calendarIdColumn != null)
                skipColumnIndex = calendarIdColumn.Cid;
            foreach (string key in dictionary.Keys)
            {
                List<Column> columnList = dictionary[key];
                if (columnList != null && columnList.Count != 0)
                {
                    // Once IsSkip is set, the loop stops and records already added stay in the
                    // list.
                    this.CheckSuspendThread();
                    if (this.IsSkip)
                        break;
                    if (skipColumnIndex >= 0)
                    {
                        Column column = columnList.Find(t => t.columnIndex == skipColumnIndex);
                        if (column != null && column.vKind == VKIND.VINT)
                        {
                            Convert.ToInt32(column.data, 16);
                        }
                    }
                    CalendarDALModel instance = new CalendarDALModel();
                    // For each mapped column, the value whose columnIndex equals the column's cid
                    // is decoded and assigned to the first public property whose
                    // PropertyMappingAttribute MatchName contains the column name, ignoring case.
                    // Because this is a substring test, a short name such as "title" also fits a
                    // MatchName like "subtitle".
                    foreach (TableModel item in this.tableDelModels)
                    {
                        Column matchedColumn = columnList.Find(t => t.columnIndex == item.Cid);
                        if (matchedColumn != null)
                        {
                            object propertyValue = scanner.ConvertColumnHexTextToObject(matchedColumn);
                            if (propertyValue != null)
                            {
                                this.properties = instance.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                                foreach (PropertyInfo propertyInfo in this.properties)
                                {
                                    PropertyMappingAttribute[] customAttributes = (PropertyMappingAttribute[])propertyInfo.GetCustomAttributes(typeof(PropertyMappingAttribute), true);
                                    if (customAttributes != null && customAttributes.Length != 0 && (!string.IsNullOrEmpty(customAttributes[0].MatchName) && customAttributes[0].MatchName.ToLower().Contains(item.Name.ToLower())))
                                    {
                                        try
                                        {
                                            // A value whose type does not fit the property is
                                            // dropped. Both this case and a failed SetValue break,
                                            // so no other property is tried for that column.
                                            if (scanner.CheckPropertyTypeIsEqual(propertyInfo, propertyValue))
                                            {
                                                // String values pass through
                                                // CommonTool.FilterTextContent before assignment.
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
                        }
                    }
                    // Links the record to its Calendars row by CalendarId; when no row matches,
                    // CalendarType stays unset.
                    if (this.calendarList != null && this.calendarList.Count > 0)
                    {
                        Calendars calendars = this.calendarList.Find(c => c.Id == instance.CalendarId);
                        if (calendars != null)
                            instance.CalendarType = calendars;
                    }
                    this.CalendarDelItemList.Add(instance);
                }
            }
            LogMessager.WriteInfo("Get deleted calendar data end. count:" + this.CalendarDelItemList.Count);
        }

        /// <summary>
        /// Rebuilds calendarList from the Calendars table on the open connection. If the table does
        /// not exist, the list is left as it was from any earlier call.
        /// </summary>
        private void GetCalendarTableObject()
        {
            if (!this.CheckTableExist("Calendars"))
                return;
            if (this.calendarList != null && this.calendarList.Count > 0)
            {
                this.calendarList.Clear();
                this.calendarList = (List<Calendars>)null;
            }
            this.calendarList = new List<Calendars>();
            using (SQLiteCommand sourceCmd = new SQLiteCommand(this.dbConnection))
            {
                bool found = false;
                string str = "";
                // Schemas that have calendar_displayName also supply account name and type; the
                // others supply only _id and name.
                if (this.CheckColumExist(sourceCmd, "Calendars", "calendar_displayName"))
                {
                    found = true;
                    str = "select _id,calendar_displayName,account_name,account_type,name from Calendars";
                }
                else
                    str = "select _id,name from Calendars";
                sourceCmd.CommandText = str;
                using (SQLiteDataReader sqLiteDataReader = sourceCmd.ExecuteReader())
                {
                    while (sqLiteDataReader.Read())
                    {
                        Calendars calendars = new Calendars();
                        // _id is read by ordinal 0, which holds for both queries.
                        calendars.Id = sqLiteDataReader.GetInt32(0);
                        if (found)
                        {
                            calendars.CalendarDisplayName = sqLiteDataReader["calendar_displayName"].ToString();
                            calendars.AccountName = sqLiteDataReader["account_name"].ToString();
                            calendars.AccountType = sqLiteDataReader["account_type"].ToString();
                        }
                        calendars.Name = sqLiteDataReader["name"].ToString();
                        this.calendarList.Add(calendars);
                    }
                }
            }
        }

        /// <summary>
        /// Tests whether the table's CREATE statement in sqlite_master contains the column name,
        /// using LIKE with % on both sides. Any column whose name contains columName therefore also
        /// counts.
        /// </summary>
        private bool CheckColumExist(SQLiteCommand sourceCmd, string tableName, string columName)
        {
            string str = "select name from sqlite_master where name = @tableName and sql like @columName";
            sourceCmd.CommandText = str;
            // Parameters are cleared before and after, so the same command can be reused for the
            // Calendars select with no leftover parameters.
            sourceCmd.Parameters.Clear();
            sourceCmd.Parameters.AddWithValue("@tableName", tableName);
            sourceCmd.Parameters.AddWithValue("@columName", "%" + columName + "%");
            bool exist = sourceCmd.ExecuteScalar() != null;
            sourceCmd.Parameters.Clear();
            return exist;
        }
    }
}
