/*
 * An entity whose column values live in a one-row DataTable rather than in properties.
 * CreateConfigDT must run before SetValue or an insert, and TableName must be set separately,
 * because GetTableName returns it and not the DataTable's name.
 */
using System.Data;

namespace JALDERO.DBModule
{
    /// <summary>
    /// 以DataTable的一行命名值表示的实体
    /// </summary>
    public class DataTableBaseEntity : BaseEntity
    {
        public string TableName { get; set; }

        internal DataTable Data { get; private set; }

        public override string GetTableName()
        {
            return TableName;
        }

        /// <summary>
        /// 创建表的一行配置
        /// </summary>
        public void CreateConfigDT(string tableName)
        {
            Data = new DataTable(tableName);
            Data.Rows.Add(Data.NewRow());
        }

        /// <summary>
        /// 设置字段值
        /// </summary>
        public void SetValue(string field, object value)
        {
            if (!Data.Columns.Contains(field))
                Data.Columns.Add(field, value == null ? typeof(object) : value.GetType());
            // A null value is stored as DBNull, so it is inserted as SQL NULL.
            Data.Rows[0][field] = value ?? System.DBNull.Value;
        }
    }
}
