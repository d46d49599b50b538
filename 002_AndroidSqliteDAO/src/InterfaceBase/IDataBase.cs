using System.Data.SQLite;

namespace AndroidSqliteDAO.InterfaceBase
{
    /// <summary>
    /// 数据库接口
    /// </summary>
    public interface IDataBase
    {
        /// <summary>
        /// 初始化数据库
        /// </summary>
        /// <returns></returns>
        bool InitNormalDataBase(string backupPath);

       /// <summary>
       /// 查询删除数据
       /// </summary>
       /// <returns></returns>
        bool QueryDataBaseDelData();
    }
}
