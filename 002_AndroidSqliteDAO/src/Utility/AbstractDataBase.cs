using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AndroidSqliteDAO.Model;
using ToolsHelper.SysLog;

namespace AndroidSqliteDAO.Utility
{
    /// <summary>
    /// Base of the DALs: the database connection, the table's columns, and the columns that mark
    /// a recovered row of the table (careColumnArray, careLen).
    /// </summary>
    public abstract class AbstractDataBase
    {
        protected string dbPath;
        protected string journalPath;
        protected string tableName;
        protected int[] careColumnArray;
        protected int careLen;
        protected List<TableModel> tableDelModels;
        protected PropertyInfo[] properties;
        protected SQLiteConnection dbConnection;
        private readonly ManualResetEvent resumeEvent = new ManualResetEvent(true);

        /// <summary>Ends a running query before its next row.</summary>
        public bool IsSkip { get; set; }

        /// <summary>Holds a running query before its next row until it is set back to false.</summary>
        public bool IsSuspend
        {
            get { return !resumeEvent.WaitOne(0); }
            set
            {
                if (value)
                {
                    resumeEvent.Reset();
                }
                else
                {
                    resumeEvent.Set();
                }
            }
        }

        protected void CheckSuspendThread()
        {
            resumeEvent.WaitOne();
        }

        /// <summary>
        /// Opens the database at path, read-only when readOnly; false when it cannot be opened.
        /// </summary>
        protected bool OpenDBCon(string path, bool readOnly)
        {
            try
            {
                CloseDBCon(true);
                dbConnection = new SQLiteConnection(ConnectionString(path, readOnly));
                dbConnection.Open();
                return true;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Open database " + path + " exception:" + ex.Message);
                dbConnection = null;
                return false;
            }
        }

        /// <summary>
        /// The connection string for the database at path. A read-only copy that has a rollback
        /// journal beside it (hot when the copy was made during a transaction) is opened
        /// immutable: read as it is, without rolling the journal back, which stays for the carver.
        /// </summary>
        internal static string ConnectionString(string path, bool readOnly)
        {
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();
            if (readOnly && File.Exists(path + "-journal"))
            {
                builder.FullUri = new Uri(Path.GetFullPath(path)).AbsoluteUri + "?immutable=1";
            }
            else
            {
                builder.DataSource = path;
            }
            builder.ReadOnly = readOnly;
            return builder.ConnectionString;
        }

        /// <summary>
        /// Closes the connection; with dispose, the connection object is released too.
        /// </summary>
        protected void CloseDBCon(bool dispose)
        {
            if (dbConnection == null)
            {
                return;
            }
            dbConnection.Close();
            if (dispose)
            {
                dbConnection.Dispose();
                dbConnection = null;
            }
        }

        /// <summary>
        /// True when the open database has a table of that name.
        /// </summary>
        protected bool CheckTableExist(string table)
        {
            using (SQLiteCommand command = new SQLiteCommand("SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = @name", dbConnection))
            {
                command.Parameters.AddWithValue("@name", table);
                return Convert.ToInt32(command.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// The columns of the table, of those named, with their index; columns the table lacks are left out.
        /// </summary>
        protected List<TableModel> QueryTableColumnIndex(List<string> columnNames, string table)
        {
            List<TableModel> result = new List<TableModel>();
            using (SQLiteCommand command = new SQLiteCommand("SELECT cid, name FROM pragma_table_info(@table)", dbConnection))
            {
                command.Parameters.AddWithValue("@table", table);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string name = reader.GetString(1);
                        if (columnNames.Exists(c => string.Equals(c, name, StringComparison.OrdinalIgnoreCase)))
                        {
                            result.Add(new TableModel { Cid = reader.GetInt32(0), Name = name });
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Sets careColumnArray and careLen to the indexes of the named columns of tableName in
        /// the database at dbPath; false when the table has none of them.
        /// </summary>
        protected bool CreateCareColumn(List<string> careColumnNames)
        {
            bool opened = dbConnection == null;
            if (opened && !OpenDBCon(dbPath, true))
            {
                return false;
            }
            try
            {
                List<TableModel> columns = QueryTableColumnIndex(careColumnNames, tableName);
                careColumnArray = columns.ConvertAll(c => c.Cid).ToArray();
                careLen = careColumnArray.Length;
                return careLen > 0;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Create care column exception:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Every row of the table, each column copied into the property whose PropertyMapping
        /// name matches it.
        /// </summary>
        protected List<T> Query<T>(string path, string table) where T : new()
        {
            List<T> rows = new List<T>();
            if (!OpenDBCon(path, true))
            {
                return rows;
            }
            try
            {
                using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM \"" + table.Replace("\"", "\"\"") + "\"", dbConnection))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    PropertyInfo[] props = typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public);
                    List<PropertyInfo>[] columnProps = new List<PropertyInfo>[reader.FieldCount];
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        string name = reader.GetName(i);
                        columnProps[i] = Array.FindAll(props, prop =>
                        {
                            PropertyMappingAttribute mapping = (PropertyMappingAttribute)Attribute.GetCustomAttribute(prop, typeof(PropertyMappingAttribute));
                            return mapping != null && string.Equals(mapping.MatchName, name, StringComparison.OrdinalIgnoreCase);
                        }).ToList();
                    }
                    while (reader.Read())
                    {
                        T row = new T();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            object value = reader.GetValue(i);
                            if (value == DBNull.Value)
                            {
                                continue;
                            }
                            foreach (PropertyInfo prop in columnProps[i])
                            {
                                prop.SetValue(row, prop.PropertyType == typeof(string) ? value.ToString() : Convert.ChangeType(value, prop.PropertyType));
                            }
                        }
                        rows.Add(row);
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Query " + table + " exception:" + ex.Message);
            }
            finally
            {
                CloseDBCon(true);
            }
            return rows;
        }

        /// <summary>
        /// Finds the columns that mark and fill the recovered rows of the DAL's table.
        /// </summary>
        public abstract bool QueryCareTableModel();
    }
}
