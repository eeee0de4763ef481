/*
 * Row read from a table or view named after this class, holding a grant's range type, condition
 * and department range.
 */
using JALDERO.DBModule;

namespace JALDERO.SysEntity
{
    /// <summary>
    /// 用户功能数据权限
    /// </summary>
    public class v_sys_user_function_dataright : BaseEntity
    {
        public string operate_range_type { get; set; }
        public string define_condition { get; set; }
        public string dept_range { get; set; }
    }
}
