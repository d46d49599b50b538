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
    /// a rollback journal. Rows equal to a live row, and rows whose readable rowid is a live row's
    /// (older versions of it), are left out. Each found row goes to the
    /// callback as JSON: a key per row mapped to its columns {columnIndex, vKind, data as hex text}.
    /// The scans return true when they ran, false when the table is missing or the file unreadable.
    /// </summary>
    public class DelDataSingleStand
    {
        public delegate void GetJson(string jsonString);

        private static readonly DelDataSingleStand instance = new DelDataSingleStand();
        private static readonly UTF8Encoding strictUtf8 = new UTF8Encoding(false, true);

        public static DelDataSingleStand CreateInstence()
        {
            return instance;
        }

        /// <summary>What the live database says of the table.</summary>
        private class TableInfo
        {
            public int RootPage;
            public int ColumnCount;
            public int RowIdColumn = -1;
            /// <summary>The columns of TEXT affinity.</summary>
            public HashSet<int> TextColumns = new HashSet<int>();
            public HashSet<string> LiveRows = new HashSet<string>();
            public HashSet<long> LiveRowIds = new HashSet<long>();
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
                Dictionary<int, int> freePages = CollectFreelist(db, pageSize);
                Dictionary<string, List<Column>> found = new Dictionary<string, List<Column>>();
                int[] care = careColumnArray ?? new int[0];
                int careCount = Math.Min(careLen, care.Length);

                if (journalPath == null)
                {
                    foreach (int page in tablePages)
                    {
                        CarvePage(db, (page - 1) * pageSize, page == 1 ? 100 : 0, usable, "p" + page, info, care, careCount, found, false);
                    }
                    foreach (KeyValuePair<int, int> page in freePages)
                    {
                        CarveRegion(db, (page.Key - 1) * pageSize + page.Value, (page.Key - 1) * pageSize + usable, "f" + page.Key, info, care, careCount, found);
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
                            if (!tablePages.Contains(page) && !freePages.ContainsKey(page) && page <= dbPageCount)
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
            using (SQLiteConnection connection = new SQLiteConnection(AbstractDataBase.ConnectionString(dbPath, true)))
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
                            string declared = reader.GetString(1).ToUpperInvariant();
                            if (!declared.Contains("INT") && (declared.Contains("CHAR") || declared.Contains("CLOB") || declared.Contains("TEXT")))
                            {
                                info.TextColumns.Add(reader.GetInt32(0));
                            }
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
                using (SQLiteCommand command = new SQLiteCommand("SELECT rowid, * FROM \"" + table.Replace("\"", "\"\"") + "\"", connection))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        info.LiveRowIds.Add(reader.GetInt64(0));
                        List<Column> row = new List<Column>();
                        for (int i = 1; i < reader.FieldCount; i++)
                        {
                            row.Add(ToColumn(i - 1, reader.GetValue(i)));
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

        /// <summary>
        /// The freelist pages, each with the offset where its old data begins: past the next-trunk
        /// pointer, the leaf count and the leaf-page list on a trunk page, 0 on a leaf page.
        /// </summary>
        private static Dictionary<int, int> CollectFreelist(byte[] db, int pageSize)
        {
            Dictionary<int, int> pages = new Dictionary<int, int>();
            int trunk = (int)ReadUInt32(db, 32);
            while (trunk > 0 && (long)trunk * pageSize <= db.Length && !pages.ContainsKey(trunk))
            {
                int start = (trunk - 1) * pageSize;
                int leaves = (int)ReadUInt32(db, start + 4);
                pages[trunk] = (int)Math.Min(8 + 4L * leaves, pageSize);
                for (int i = 0; i < leaves && 8 + 4 * i < pageSize; i++)
                {
                    pages[(int)ReadUInt32(db, start + 8 + 4 * i)] = 0;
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
            // the pointers of cells deleted since stay after the live ones: offsets into the page, not row data
            int gap = header + 8 + 2 * cells;
            int gapEnd = pageStart + Math.Min(contentStart, usable);
            for (int pointer = ReadUInt16(data, gap); gap + 1 < gapEnd && pointer > gap - pageStart && pointer < usable; pointer = ReadUInt16(data, gap))
            {
                gap += 2;
            }
            CarveRegion(data, gap, gapEnd, key + "g", info, care, careCount, found);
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
                    long rowId = ReadVarint(data, cell + length, out rowIdLength);
                    int record = cell + length + rowIdLength;
                    Candidate candidate = ReadRecord(data, record, (int)Math.Min(record + payload, pageStart + usable), info, care, careCount);
                    if (candidate != null)
                    {
                        candidate.RowId = rowId;
                        Keep(candidate, key + "c" + i, info, found);
                    }
                }
            }
        }

        /// <summary>
        /// Tries at every offset of the region a whole record, or a freed cell whose first four
        /// bytes hold a freeblock's next pointer and size (a size past the region is cut at its end).
        /// </summary>
        private void CarveRegion(byte[] data, int start, int end, string key, TableInfo info, int[] care, int careCount, Dictionary<string, List<Column>> found)
        {
            for (int p = start; p < end - 1; p++)
            {
                // a record with fewer columns than the table is taken only with its whole cell
                Candidate candidate = ReadRecord(data, p, end, info, care, careCount);
                if (candidate != null && !WholeCell(data, start, candidate) && candidate.Types.Count < info.ColumnCount)
                {
                    candidate = null;
                }
                if (candidate == null && ReadUInt16(data, p + 2) >= 6)
                {
                    candidate = ReadFreedCell(data, p, end, info, care, careCount);
                    if (candidate != null)
                    {
                        WholeCell(data, start, candidate);
                    }
                }
                if (candidate != null)
                {
                    Keep(candidate, key + "o" + (p - start), info, found);
                    p = candidate.End - 1;
                }
            }
        }

        /// <summary>A freeblock: the freed cell at its start, then what else lies in it.</summary>
        private void CarveFreeblock(byte[] data, int start, int end, string key, TableInfo info, int[] care, int careCount, Dictionary<string, List<Column>> found)
        {
            Candidate candidate = ReadFreedCell(data, start, end, info, care, careCount);
            if (candidate != null)
            {
                Keep(candidate, key, info, found);
            }
            CarveRegion(data, candidate != null ? candidate.End : start + 4, end, key + "n", info, care, careCount, found);
        }

        /// <summary>A recovered record: its columns, where it lies, and its rowid when that could be read.</summary>
        private class Candidate
        {
            public List<Column> Row;
            public List<long> Types;
            public int Start;
            public int HeaderSize;
            public int End;
            public long RowId = -1;
        }

        /// <summary>
        /// A freed cell at start: its first four bytes now hold the freeblock's next pointer and
        /// size, which covered the payload length, the rowid and maybe the record header's first
        /// bytes. Each layout of those lost bytes is tried (a lost header size is rebuilt from the
        /// serial types read, a lost first serial type is the NULL of an INTEGER PRIMARY KEY
        /// column), with all the table's columns or, for a record from before an ADD COLUMN, fewer.
        /// The layout kept is the one whose record ends where the freeblock's size says, else the
        /// first with all columns; each must fit the column affinities (Decode).
        /// </summary>
        private Candidate ReadFreedCell(byte[] data, int start, int end, TableInfo info, int[] care, int careCount)
        {
            int size = ReadUInt16(data, start + 2);
            int limit = Math.Min(start + size, end);
            Candidate first = null;
            for (int prefix = 2; prefix <= 5; prefix++)
            {
                List<Candidate> layouts = new List<Candidate>();
                if (prefix >= 4)
                {
                    layouts.Add(ReadRecord(data, start + prefix, limit, info, care, careCount));
                }
                else if (prefix == 3 || info.RowIdColumn == 0)
                {
                    List<long> types = new List<long>();
                    List<int> ends = new List<int>();
                    if (prefix == 2)
                    {
                        types.Add(0);
                        ends.Add(start + 4);
                    }
                    for (int p = start + 4; types.Count < info.ColumnCount && p < limit; )
                    {
                        int length;
                        types.Add(ReadVarint(data, p, out length));
                        p += length;
                        ends.Add(p);
                    }
                    for (int count = types.Count; count >= 1; count--)
                    {
                        int body = ends[count - 1];
                        int headerSize = 1 + body - (start + 4) + (prefix == 2 ? 1 : 0);
                        long length = body;
                        for (int i = 0; i < count; i++)
                        {
                            length += Math.Max(0, ContentSize(types[i]));
                        }
                        if (headerSize < 128 && (count == info.ColumnCount || length == start + size))
                        {
                            Candidate candidate = Decode(data, body, limit, types.GetRange(0, count), info, care, careCount);
                            if (candidate != null)
                            {
                                candidate.Start = start + prefix;
                                candidate.HeaderSize = headerSize;
                            }
                            layouts.Add(candidate);
                        }
                    }
                }
                foreach (Candidate candidate in layouts)
                {
                    if (candidate == null || VarintLength(candidate.End - candidate.Start) >= prefix)
                    {
                        continue;
                    }
                    if (candidate.End == start + size)
                    {
                        return candidate;
                    }
                    if (first == null && candidate.Types.Count == info.ColumnCount)
                    {
                        first = candidate;
                    }
                }
            }
            return first;
        }

        /// <summary>
        /// True when the candidate's header is whole and a cell's payload length (equal to the
        /// record's) and rowid stand before it, from start on: the candidate then gets that rowid.
        /// </summary>
        private static bool WholeCell(byte[] data, int start, Candidate candidate)
        {
            int length;
            if (ReadVarint(data, candidate.Start, out length) != candidate.HeaderSize)
            {
                return false;
            }
            for (int i = 0, p = candidate.Start + length; i < candidate.Types.Count; i++, p += length)
            {
                if (ReadVarint(data, p, out length) != candidate.Types[i])
                {
                    return false;
                }
            }
            long recordLength = candidate.End - candidate.Start;
            int payloadLength = VarintLength(recordLength);
            for (int rowIdLength = 1; rowIdLength <= 9; rowIdLength++)
            {
                int cell = candidate.Start - rowIdLength - payloadLength;
                int readLength;
                if (cell >= start && ReadVarint(data, cell, out readLength) == recordLength && readLength == payloadLength)
                {
                    long rowId = ReadVarint(data, cell + payloadLength, out readLength);
                    if (readLength == rowIdLength && (data[cell + payloadLength + rowIdLength - 1] & 0x80) == 0)
                    {
                        candidate.RowId = rowId;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>A record whose header is whole at p, or null when there is none.</summary>
        private Candidate ReadRecord(byte[] data, int p, int end, TableInfo info, int[] care, int careCount)
        {
            int length;
            long headerSize = ReadVarint(data, p, out length);
            if (headerSize < 2 || headerSize > 9 * info.ColumnCount + 9 || p + headerSize > end)
            {
                return null;
            }
            List<long> types = new List<long>();
            int q = p + length;
            while (q < p + headerSize && types.Count < info.ColumnCount)
            {
                int typeLength;
                types.Add(ReadVarint(data, q, out typeLength));
                q += typeLength;
            }
            if (q != p + headerSize)
            {
                return null;
            }
            Candidate candidate = Decode(data, q, end, types, info, care, careCount);
            if (candidate != null)
            {
                candidate.Start = p;
                candidate.HeaderSize = (int)headerSize;
            }
            return candidate;
        }

        /// <summary>
        /// The record's values from its serial types (fewer than the columns: the missing trailing
        /// ones are NULL), or null when they run past end, a text is not UTF-8, a care column is
        /// NULL, or a type does not fit its column: an INTEGER PRIMARY KEY column holds NULL, a
        /// TEXT column NULL, text or a blob (SQLite turns numbers stored there into text).
        /// </summary>
        private Candidate Decode(byte[] data, int body, int end, List<long> types, TableInfo info, int[] care, int careCount)
        {
            List<Column> row = new List<Column>();
            int p = body;
            for (int i = 0; i < info.ColumnCount; i++)
            {
                long type = i < types.Count ? types[i] : 0;
                int size = ContentSize(type);
                if (size < 0 || p + size > end || (type != 0 && (i == info.RowIdColumn || (info.TextColumns.Contains(i) && type < 12))))
                {
                    return null;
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
                        return null;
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
                    return null;
                }
            }
            return new Candidate { Row = row, Types = types, End = p };
        }

        /// <summary>
        /// Adds the recovered row, unless its rowid is a live row's (an older version of that row)
        /// or its values equal a live or an already found row.
        /// </summary>
        private static void Keep(Candidate candidate, string key, TableInfo info, Dictionary<string, List<Column>> found)
        {
            if (candidate.RowId >= 0 && info.LiveRowIds.Contains(candidate.RowId))
            {
                return;
            }
            string signature = Signature(candidate.Row, info.RowIdColumn);
            if (info.LiveRows.Add(signature))
            {
                found[key] = candidate.Row.FindAll(c => c.vKind != VKIND.VNULL);
            }
        }

        private static int VarintLength(long value)
        {
            int length = 1;
            while (length < 9 && (ulong)value >= 1UL << (7 * length))
            {
                length++;
            }
            return length;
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
        /// The column's value: int for an integer that fits (long when not), double for a float,
        /// string for text, bytes for a blob.
        /// </summary>
        public object ConvertColumnHexTextToObject(Column column)
        {
            if (column == null || column.data == null)
            {
                return null;
            }
            switch (column.vKind)
            {
                case VKIND.VINT:
                    long integer = Convert.ToInt64(column.data, 16);
                    return integer >= int.MinValue && integer <= int.MaxValue ? (object)(int)integer : integer;
                case VKIND.VFLOAT: return BitConverter.Int64BitsToDouble(Convert.ToInt64(column.data, 16));
                case VKIND.TEXT: return Encoding.UTF8.GetString(Convert.FromHexString(column.data));
                case VKIND.BLOBEX: return Convert.FromHexString(column.data);
                default: return null;
            }
        }

        /// <summary>
        /// True when the value is of the property's type, or an int for a long property (which
        /// SetValue widens), so that it can be stored in it.
        /// </summary>
        public bool CheckPropertyTypeIsEqual(PropertyInfo propertyInfo, object value)
        {
            if (value == null)
            {
                return false;
            }
            Type type = propertyInfo.PropertyType;
            return type == value.GetType() || (type == typeof(long) && value is int);
        }
    }
}
