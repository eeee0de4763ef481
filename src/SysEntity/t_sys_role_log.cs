/*
 * Row of t_sys_role_log: the action, its message, the acting user, time, and the entity's table
 * name.
 */
using System;
using JALDERO.DBModule;

namespace JALDERO.SysEntity
{
    /// <summary>
    /// 角色操作日志
    /// </summary>
    public class t_sys_role_log : BaseEntity
    {
        public string action { get; set; }
        public Guid add_user { get; set; }
        public string role_message { get; set; }
        public string entity { get; set; }
        public DateTime add_time { get; set; }
    }
}
