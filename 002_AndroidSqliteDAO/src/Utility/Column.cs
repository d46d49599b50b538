namespace AndroidSqliteDAO.Utility
{
    /// <summary>
    /// One value of a recovered row: the column's index in the table, its kind, and its bytes as hex text.
    /// </summary>
    public class Column
    {
        public int columnIndex { get; set; }
        public VKIND vKind { get; set; }
        public string data { get; set; }
    }

    /// <summary>
    /// A column of a table as PRAGMA table_info gives it.
    /// </summary>
    public class TableModel
    {
        public int Cid { get; set; }
        public string Name { get; set; }
    }
}
