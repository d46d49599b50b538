using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using ToolsHelper.SysLog;

namespace AndroidSqliteDAO.Utility
{
    /// <summary>
    /// Recovers deleted rows of a table from an SQLite file: record cells left in the freeblocks and
    /// the unallocated space of the table's leaf pages, in freelist pages, and in the page images of
    /// a rollback journal. Rows equal to a live row are left out. Each found row goes to the
    /// callback as JSON: a key per row mapped to its columns {columnIndex, vKind, data as hex text}.
    /// The scans return true when they ran, false when the table is missing or the file unreadable.
    /// </summary>
    public class DelDataSingleStand
    {
        public delegate void GetJson(string jsonString);

        private static readonly DelDataSingleStand instence = new DelDataSingleStand();
        private static readonly UTF8Encoding strictUtf8 = new UTF8Encoding(false, true);

        public static DelDataSingleStand CreateInstence()
        {
            return instence;
        }

        /// <summary>What the live database says of the table.</summary>
        private class TableInfo
        {
            public int RootPage;
            public int ColumnCount;
            public int RowIdColumn = -1;
            public HashSet<string> LiveRows = new HashSet<string>();
        }

        public bool QueryDelData(string dbPath, string table, GetJson callback, int[] careColumnArray, int careLen, bool isTable)
        {
            return Recover(dbPath, null, table, callback, careColumnArray, careLen);
        }

        public bool QueryDelDataFromJournal(string dbPath, string journalPath, string table, GetJson callback, int[] careColumnArray, int careLen, bool isTable)
        {
            return File.Exists(journalPath) && Recover(dbPath, journalPath, table, callback, careColumnArray, careLen);
        }

        private bool Recover(string dbPath, string journalPath, string table, GetJson callback, int[] careColumnArray, int careLen)
        {
            try
            {
                TableInfo info = ReadTableInfo(dbPath, table);
                if (info == null)
                {
                    return false;
                }
                byte[] db = File.ReadAllBytes(dbPath);
                int pageSize = ReadUInt16(db, 16) == 1 ? 65536 : ReadUInt16(db, 16);
                int usable = pageSize - db[20];
                HashSet<int> tablePages = new HashSet<int>();
                CollectLeafPages(db, pageSize, info.RootPage, tablePages, 0);
                HashSet<int> freePages = CollectFreelist(db, pageSize);
                Dictionary<string, List<Column>> found = new Dictionary<string, List<Column>>();
                int[] care = careColumnArray ?? new int[0];
                int careCount = Math.Min(careLen, care.Length);

                if (journalPath == null)
                {
                    foreach (int page in tablePages)
                    {
                        CarvePage(db, (page - 1) * pageSize, page == 1 ? 100 : 0, usable, "p" + page, info, care, careCount, found, false);
                    }
                    foreach (int page in freePages)
                    {
                        CarveRegion(db, (page - 1) * pageSize, (page - 1) * pageSize + usable, "f" + page, info, care, careCount, found);
                    }
                }
                else
                {
                    byte[] journal = File.ReadAllBytes(journalPath);
                    // A journal kept after its commit (PERSIST) has its header zeroed: the page
                    // size is then the database's and the first record starts at a sector boundary.
                    bool hasHeader = journal.Length >= 28 && ReadUInt32(journal, 0) == 0xd9d505f9 && ReadUInt32(journal, 4) == 0x20a163d7;
                    int journalPageSize = hasHeader && ReadUInt32(journal, 24) > 0 ? (int)ReadUInt32(journal, 24) : pageSize;
                    int dbPageCount = db.Length / pageSize;
                    List<int> sectors = new List<int>();
                    if (hasHeader)
                    {
                        sectors.Add((int)ReadUInt32(journal, 20));
                    }
                    else
                    {
                        for (int sector = 512; sector <= 65536; sector *= 2)
                        {
                            sectors.Add(sector);
                        }
                    }
                    foreach (int sector in sectors)
                    {
                        for (long offset = sector; offset + 4 + journalPageSize <= journal.Length; offset += 8 + journalPageSize)
                        {
                            int page = (int)ReadUInt32(journal, (int)offset);
                            if (page == 0 || page > dbPageCount + 1000)
                            {
                                break;
                            }
                            if (!tablePages.Contains(page) && !freePages.Contains(page) && page <= dbPageCount)
                            {
                                continue;
                            }
                            CarvePage(journal, (int)offset + 4, page == 1 ? 100 : 0, journalPageSize - db[20], "j" + sector + "_" + page, info, care, careCount, found, true);
                        }
                    }
                }
                if (found.Count > 0 && callback != null)
                {
                    callback(JsonConvert.SerializeObject(found));
                }
                return true;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Recover deleted rows of " + table + " exception:" + ex.Message);
                return false;
            }
        }

        private static TableInfo ReadTableInfo(string dbPath, string table)
        {
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();
            builder.DataSource = dbPath;
            builder.ReadOnly = true;
            using (SQLiteConnection connection = new SQLiteConnection(builder.ConnectionString))
            {
                connection.Open();
                TableInfo info = new TableInfo();
                using (SQLiteCommand command = new SQLiteCommand("SELECT rootpage FROM sqlite_master WHERE type = 'table' AND name = @name", connection))
                {
                    command.Parameters.AddWithValue("@name", table);
                    object root = command.ExecuteScalar();
                    if (root == null || root == DBNull.Value)
                    {
                        return null;
                    }
                    info.RootPage = Convert.ToInt32(root);
                }
                int primaryKeys = 0;
                using (SQLiteCommand command = new SQLiteCommand("SELECT cid, type, pk FROM pragma_table_info(@name)", connection))
                {
                    command.Parameters.AddWithValue("@name", table);
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            info.ColumnCount++;
                            if (reader.GetInt32(2) > 0)
                            {
                                primaryKeys++;
                                if (string.Equals(reader.GetString(1), "INTEGER", StringComparison.OrdinalIgnoreCase))
                                {
                                    info.RowIdColumn = reader.GetInt32(0);
                                }
                            }
                        }
                    }
                }
                if (primaryKeys != 1)
                {
                    info.RowIdColumn = -1;
                }
                using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM \"" + table.Replace("\"", "\"\"") + "\"", connection))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        List<Column> row = new List<Column>();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            row.Add(ToColumn(i, reader.GetValue(i)));
                        }
                        info.LiveRows.Add(Signature(row, info.RowIdColumn));
                    }
                }
                return info;
            }
        }

        private static Column ToColumn(int index, object value)
        {
            Column column = new Column { columnIndex = index };
            if (value == null || value == DBNull.Value)
            {
                column.vKind = VKIND.VNULL;
            }
            else if (value is long || value is int)
            {
                column.vKind = VKIND.VINT;
                column.data = Convert.ToInt64(value).ToString("X");
            }
            else if (value is double)
            {
                column.vKind = VKIND.VFLOAT;
                column.data = BitConverter.DoubleToInt64Bits((double)value).ToString("X16");
            }
            else if (value is byte[])
            {
                column.vKind = VKIND.BLOBEX;
                column.data = Convert.ToHexString((byte[])value);
            }
            else
            {
                column.vKind = VKIND.TEXT;
                column.data = Convert.ToHexString(Encoding.UTF8.GetBytes(value.ToString()));
            }
            return column;
        }

        /// <summary>The row's values without the rowid column, to compare recovered rows with live ones.</summary>
        private static string Signature(List<Column> row, int rowIdColumn)
        {
            StringBuilder builder = new StringBuilder();
            foreach (Column column in row)
            {
                if (column.columnIndex != rowIdColumn)
                {
                    builder.Append((int)column.vKind).Append(':').Append(column.data).Append('|');
                }
            }
            return builder.ToString();
        }

        private static void CollectLeafPages(byte[] db, int pageSize, int page, HashSet<int> pages, int depth)
        {
            long start = (long)(page - 1) * pageSize;
            if (page < 1 || start >= db.Length || depth > 32 || pages.Contains(page))
            {
                return;
            }
            int header = (int)start + (page == 1 ? 100 : 0);
            if (db[header] == 0x0D)
            {
                pages.Add(page);
            }
            else if (db[header] == 0x05)
            {
                int cells = ReadUInt16(db, header + 3);
                for (int i = 0; i < cells; i++)
                {
                    int cell = (int)start + ReadUInt16(db, header + 12 + 2 * i);
                    CollectLeafPages(db, pageSize, (int)ReadUInt32(db, cell), pages, depth + 1);
                }
                CollectLeafPages(db, pageSize, (int)ReadUInt32(db, header + 8), pages, depth + 1);
            }
        }

        private static HashSet<int> CollectFreelist(byte[] db, int pageSize)
        {
            HashSet<int> pages = new HashSet<int>();
            int trunk = (int)ReadUInt32(db, 32);
            while (trunk > 0 && (long)trunk * pageSize <= db.Length && !pages.Contains(trunk))
            {
                int start = (trunk - 1) * pageSize;
                pages.Add(trunk);
                int leaves = (int)ReadUInt32(db, start + 4);
                for (int i = 0; i < leaves && 8 + 4 * i < pageSize; i++)
                {
                    pages.Add((int)ReadUInt32(db, start + 8 + 4 * i));
                }
                trunk = (int)ReadUInt32(db, start);
            }
            return pages;
        }

        /// <summary>
        /// A table leaf page: its free space, and with allCells its live cells too (a journal's
        /// page image holds the rows as they were before the change).
        /// </summary>
        private void CarvePage(byte[] data, int pageStart, int headerOffset, int usable, string key, TableInfo info, int[] care, int careCount, Dictionary<string, List<Column>> found, bool allCells)
        {
            int header = pageStart + headerOffset;
            if (data[header] != 0x0D)
            {
                return;
            }
            int cells = ReadUInt16(data, header + 3);
            int contentStart = ReadUInt16(data, header + 5);
            if (contentStart == 0)
            {
                contentStart = 65536;
            }
            CarveRegion(data, header + 8 + 2 * cells, pageStart + Math.Min(contentStart, usable), key + "g", info, care, careCount, found);
            int freeblock = ReadUInt16(data, header + 1);
            for (int guard = 0; freeblock > 0 && freeblock + 4 <= usable && guard < 1000; guard++)
            {
                int size = ReadUInt16(data, pageStart + freeblock + 2);
                CarveFreeblock(data, pageStart + freeblock, Math.Min(pageStart + freeblock + size, pageStart + usable), key + "b" + freeblock, info, care, careCount, found);
                freeblock = ReadUInt16(data, pageStart + freeblock);
            }
            if (allCells)
            {
                for (int i = 0; i < cells; i++)
                {
                    int cell = pageStart + ReadUInt16(data, header + 8 + 2 * i);
                    int length;
                    long payload = ReadVarint(data, cell, out length);
                    int rowIdLength;
                    ReadVarint(data, cell + length, out rowIdLength);
                    int record = cell + length + rowIdLength;
                    TryRecord(data, record, (int)Math.Min(record + payload, pageStart + usable), key + "c" + i, info, care, careCount, found);
                }
            }
        }

        /// <summary>
        /// Tries at every offset of the region a record with an intact header, or a freed cell
        /// whose first four bytes hold a freeblock's next pointer and size.
        /// </summary>
        private void CarveRegion(byte[] data, int start, int end, string key, TableInfo info, int[] care, int careCount, Dictionary<string, List<Column>> found)
        {
            for (int p = start; p < end - 1; p++)
            {
                int next = TryRecord(data, p, end, key + "o" + (p - start), info, care, careCount, found);
                int size = ReadUInt16(data, p + 2);
                if (next == 0 && size >= 6 && p + size <= end)
                {
                    next = TryFreedCell(data, p, p + size, key + "d" + (p - start), info, care, careCount, found);
                }
                if (next > p)
                {
                    p = next - 1;
                }
            }
        }

        /// <summary>A freeblock: the freed cell at its start, then what else lies in it.</summary>
        private void CarveFreeblock(byte[] data, int start, int end, string key, TableInfo info, int[] care, int careCount, Dictionary<string, List<Column>> found)
        {
            int next = TryFreedCell(data, start, end, key, info, care, careCount, found);
            CarveRegion(data, next > 0 ? next : start + 4, end, key + "n", info, care, careCount, found);
        }

        /// <summary>
        /// A freed cell at start: its first four bytes now hold the freeblock's next pointer and
        /// size, which covers the payload length, the rowid and the record header's first bytes.
        /// The lost header bytes are rebuilt from the table's column count (a lost first serial
        /// type is the NULL of an INTEGER PRIMARY KEY column). The offset after the record, or 0.
        /// </summary>
        private int TryFreedCell(byte[] data, int start, int end, string key, TableInfo info, int[] care, int careCount, Dictionary<string, List<Column>> found)
        {
            for (int prefix = 2; prefix <= 5; prefix++)
            {
                int record = start + prefix;
                int lost = start + 4 - (record + 1);
                if (lost < 0)
                {
                    int next = TryRecord(data, record, end, key, info, care, careCount, found);
                    if (next > 0)
                    {
                        return next;
                    }
                    continue;
                }
                if (lost > 1 || (lost == 1 && info.RowIdColumn != 0))
                {
                    continue;
                }
                List<long> types = new List<long>();
                if (lost == 1)
                {
                    types.Add(0);
                }
                int p = start + 4;
                while (types.Count < info.ColumnCount && p < end)
                {
                    int length;
                    types.Add(ReadVarint(data, p, out length));
                    p += length;
                }
                if (types.Count != info.ColumnCount)
                {
                    continue;
                }
                int after = Decode(data, p, end, types, key, info, care, careCount, found);
                if (after > 0)
                {
                    return after;
                }
            }
            return 0;
        }

        /// <summary>A record whose header is whole at p; the offset after it, or 0 when there is none.</summary>
        private int TryRecord(byte[] data, int p, int end, string key, TableInfo info, int[] care, int careCount, Dictionary<string, List<Column>> found)
        {
            int length;
            long headerSize = ReadVarint(data, p, out length);
            if (headerSize < 1 + info.ColumnCount || headerSize > 9 * info.ColumnCount + 9 || p + headerSize > end)
            {
                return 0;
            }
            List<long> types = new List<long>();
            int q = p + length;
            while (q < p + headerSize)
            {
                int typeLength;
                types.Add(ReadVarint(data, q, out typeLength));
                q += typeLength;
            }
            if (q != p + headerSize || types.Count != info.ColumnCount)
            {
                return 0;
            }
            return Decode(data, q, end, types, key, info, care, careCount, found);
        }

        private int Decode(byte[] data, int body, int end, List<long> types, string key, TableInfo info, int[] care, int careCount, Dictionary<string, List<Column>> found)
        {
            List<Column> row = new List<Column>();
            int p = body;
            for (int i = 0; i < types.Count; i++)
            {
                long type = types[i];
                int size = ContentSize(type);
                if (size < 0 || p + size > end)
                {
                    return 0;
                }
                Column column = new Column { columnIndex = i };
                if (type == 0)
                {
                    column.vKind = VKIND.VNULL;
                }
                else if (type <= 6 || type == 8 || type == 9)
                {
                    long value = type == 8 ? 0 : type == 9 ? 1 : 0;
                    if (type <= 6)
                    {
                        value = (sbyte)data[p];
                        for (int b = 1; b < size; b++)
                        {
                            value = (value << 8) | data[p + b];
                        }
                    }
                    column.vKind = VKIND.VINT;
                    column.data = value.ToString("X");
                }
                else if (type == 7)
                {
                    column.vKind = VKIND.VFLOAT;
                    column.data = Convert.ToHexString(data, p, 8);
                }
                else if (type % 2 == 0)
                {
                    column.vKind = VKIND.BLOBEX;
                    column.data = Convert.ToHexString(data, p, size);
                }
                else
                {
                    try
                    {
                        strictUtf8.GetString(data, p, size);
                    }
                    catch (ArgumentException)
                    {
                        return 0;
                    }
                    column.vKind = VKIND.TEXT;
                    column.data = Convert.ToHexString(data, p, size);
                }
                row.Add(column);
                p += size;
            }
            for (int i = 0; i < careCount; i++)
            {
                if (care[i] >= row.Count || row[care[i]].vKind == VKIND.VNULL)
                {
                    return 0;
                }
            }
            string signature = Signature(row, info.RowIdColumn);
            if (info.LiveRows.Contains(signature))
            {
                return p;
            }
            info.LiveRows.Add(signature);
            found[key] = row.FindAll(c => c.vKind != VKIND.VNULL);
            return p;
        }

        private static int ContentSize(long type)
        {
            switch (type)
            {
                case 0: case 8: case 9: return 0;
                case 1: return 1;
                case 2: return 2;
                case 3: return 3;
                case 4: return 4;
                case 5: return 6;
                case 6: case 7: return 8;
                case 10: case 11: return -1;
                default: return type > 0 && type < 1000000 ? (int)((type - 12) / 2) : -1;
            }
        }

        private static long ReadVarint(byte[] data, int p, out int length)
        {
            long value = 0;
            for (length = 1; length <= 9 && p + length - 1 < data.Length; length++)
            {
                byte b = data[p + length - 1];
                if (length == 9)
                {
                    return (value << 8) | b;
                }
                value = (value << 7) | (long)(b & 0x7F);
                if ((b & 0x80) == 0)
                {
                    return value;
                }
            }
            return value;
        }

        private static int ReadUInt16(byte[] data, int p)
        {
            return p + 1 < data.Length ? (data[p] << 8) | data[p + 1] : 0;
        }

        private static uint ReadUInt32(byte[] data, int p)
        {
            return p + 3 < data.Length ? (uint)((data[p] << 24) | (data[p + 1] << 16) | (data[p + 2] << 8) | data[p + 3]) : 0;
        }

        /// <summary>
        /// The column's value: long for an integer, double for a float, string for text, bytes for a blob.
        /// </summary>
        public object ConvertColumnHexTextToObject(Column column)
        {
            if (column == null || column.data == null)
            {
                return null;
            }
            switch (column.vKind)
            {
                case VKIND.VINT: return Convert.ToInt64(column.data, 16);
                case VKIND.VFLOAT: return BitConverter.Int64BitsToDouble(Convert.ToInt64(column.data, 16));
                case VKIND.TEXT: return Encoding.UTF8.GetString(Convert.FromHexString(column.data));
                case VKIND.BLOBEX: return Convert.FromHexString(column.data);
                default: return null;
            }
        }

        /// <summary>
        /// True when the value is of the property's type, so that it can be stored in it.
        /// </summary>
        public bool CheckPropertyTypeIsEqual(PropertyInfo propertyInfo, object value)
        {
            if (value == null)
            {
                return false;
            }
            Type type = propertyInfo.PropertyType;
            return type == value.GetType();
        }
    }
}
