/*
 * Reflection-based data access over PostgreSQL. Every call opens its own connection from
 * ConnectionString, builds SQL from the entity's table name plus a caller-supplied condition or
 * the entity's values, and maps result rows back onto properties by column name. All lookups end
 * in Query, and Insert and Update end in Execute after GetValues collects the column values.
 * Update and the non-generic lookup read the protected entity field, so it must be set before they
 * are called; CheckData is the hook subclasses override to block bad updates.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Npgsql;

namespace JALDERO.DBModule
{
    /// <summary>
    /// 数据访问基类
    /// </summary>
    public class BaseBussnies
    {
        /// <summary>
        /// 数据库连接串: 环境变量JALDERO_CONNECTION, 默认为db/start.sh建立的本地数据库
        /// </summary>
        public static string ConnectionString = Environment.GetEnvironmentVariable("JALDERO_CONNECTION")
            ?? "Host=localhost;Database=jaldero;Username=jaldero;Password=jaldero";

        protected BaseEntity entity;

        #region 校验
        /// <summary>
        /// 数据校验, 返回错误信息, 无错误时为""
        /// </summary>
        public virtual string CheckData(BaseEntity entity)
        {
            return "";
        }
        #endregion

        #region 查询
        public BaseEntity GetEntityByCondition(string condition)
        {
            // The condition is inserted verbatim after "where", for example "username='a'". Rows
            // become instances of entity's runtime type, and the result is null when nothing
            // matches.
            return Query(entity.GetType(), "select * from " + entity.GetTableName() + " where " + condition).FirstOrDefault();
        }

        public T GetEntityByCondition<T>(string condition) where T : BaseEntity, new()
        {
            return GetEntitys<T>(condition).FirstOrDefault();
        }

        public IList<T> GetEntitys<T>(string condition) where T : BaseEntity, new()
        {
            // A throwaway new T() is created only to ask for its table name, so SysUser queries
            // t_sys_user.
            return GetEntitysBySqlComm<T>("select * from " + new T().GetTableName() + " where " + condition);
        }

        public IList<T> GetEntitysBySqlComm<T>(string sql) where T : BaseEntity, new()
        {
            // Cast<T> cannot fail, because Query created every item with Activator from typeof(T).
            return Query(typeof(T), sql).Cast<T>().ToList();
        }

        /// <summary>
        /// 执行查询, 按列名(不区分大小写)映射到实体属性, 实体没有的列跳过
        /// </summary>
        private static List<BaseEntity> Query(Type type, string sql)
        {
            var list = new List<BaseEntity>();
            using (var conn = new NpgsqlConnection(ConnectionString))
            {
                conn.Open();
                using (var reader = new NpgsqlCommand(sql, conn).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var item = (BaseEntity)Activator.CreateInstance(type);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // A column "UserName" fills property username. A column with no
                            // matching property is skipped. The column's value type must be
                            // assignable to the property (a uuid column to a Guid), or SetValue
                            // throws.
                            var property = type.GetProperty(reader.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                            // A NULL column leaves the property at its default, such as null or
                            // Guid.Empty.
                            if (property != null && !reader.IsDBNull(i))
                                property.SetValue(item, reader.GetValue(i));
                        }
                        list.Add(item);
                    }
                }
            }
            return list;
        }
        #endregion

        #region 增改
        public bool Insert(BaseEntity entity)
        {
            var values = GetValues(entity);
            // For a SysRole this produces "insert into t_sys_role (id,role_name) values
            // (@id,@role_name)", with columns in the order reflection lists the properties. The
            // result is true when at least one row is inserted.
            return Execute("insert into " + entity.GetTableName() + " (" + string.Join(",", values.Keys)
                + ") values (" + string.Join(",", values.Keys.Select(k => "@" + k)) + ")", values) > 0;
        }

        public bool Update()
        {
            // A non-empty message from CheckData rejects the update before any connection is
            // opened.
            if (!string.IsNullOrEmpty(CheckData(entity)))
                return false;

            var values = GetValues(entity);
            return Execute("update " + entity.GetTableName() + " set "
                + string.Join(",", values.Keys.Where(k => k != "id").Select(k => k + "=@" + k)) + " where id=@id", values) > 0;
        }

        /// <summary>
        /// 实体的字段值: DataTableBaseEntity取其行, 其他实体取其属性
        /// </summary>
        private static Dictionary<string, object> GetValues(BaseEntity entity)
        {
            if (entity is DataTableBaseEntity table)
                return table.Data.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => table.Data.Rows[0][c]);

            // All public properties, inherited id included. Nulls become DBNull so they are sent
            // as SQL NULL.
            return entity.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(entity) ?? DBNull.Value);
        }

        private static int Execute(string sql, Dictionary<string, object> values)
        {
            using (var conn = new NpgsqlConnection(ConnectionString))
            {
                conn.Open();
                var cmd = new NpgsqlCommand(sql, conn);
                foreach (var value in values)
                    cmd.Parameters.AddWithValue(value.Key, value.Value);
                return cmd.ExecuteNonQuery();
            }
        }
        #endregion
    }
}
