/*
 * Row of view TableInfoStruc, its class-name table, giving one table's column name.
 */
namespace JALDERO.DBModule.Sys
{
    /// <summary>
    /// 表的列结构(视图TableInfoStruc)
    /// </summary>
    public class TableInfoStruc : BaseEntity
    {
        public string TableName { get; set; }
        public string ColName { get; set; }
    }
}
