/*
 * Row of t_sys_data_log. The tests show json_data holding entity JSON or SQL text, and entity
 * holding a table name.
 */
using System;
using JALDERO.DBModule;

namespace JALDERO.SysEntity
{
    /// <summary>
    /// 数据变更日志
    /// </summary>
    public class t_sys_data_log : BaseEntity
    {
        public string action { get; set; }
        public Guid add_user { get; set; }
        public string json_data { get; set; }
        public string entity { get; set; }
        public DateTime add_time { get; set; }
    }
}
