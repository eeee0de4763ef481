/*
 * Row naming, per entity, which columns hold the owning user and department for data-right
 * filters.
 */
using JALDERO.DBModule;

namespace JALDERO.SysEntity
{
    /// <summary>
    /// 实体数据权限配置
    /// </summary>
    public class t_set_entity : BaseEntity
    {
        public string entity_name { get; set; }
        public string dept_field { get; set; }
        public string user_field { get; set; }
    }
}
