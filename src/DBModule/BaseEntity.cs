/*
 * Base for every entity: each carries a Guid id, names its table through the overridable
 * GetTableName, and serializes its runtime-type properties to JSON.
 */
using System;
using System.Text.Json;

namespace JALDERO.DBModule
{
    /// <summary>
    /// 实体基类
    /// </summary>
    public class BaseEntity
    {
        public Guid id { get; set; }

        /// <summary>
        /// 实体对应的表名(类名, SysUser与SysRole除外)
        /// </summary>
        public virtual string GetTableName()
        {
            // The runtime class name is used, so t_sys_token maps to table t_sys_token and SysUser
            // maps to t_sys_user.
            switch (GetType().Name)
            {
                case "SysUser":
                    return "t_sys_user";
                case "SysRole":
                    return "t_sys_role";
                default:
                    return GetType().Name;
            }
        }

        /// <summary>
        /// 实体属性的JSON
        /// </summary>
        public string ToJSON()
        {
            // Passing the runtime type includes the derived properties, not just id.
            return JsonSerializer.Serialize(this, GetType());
        }
    }
}
