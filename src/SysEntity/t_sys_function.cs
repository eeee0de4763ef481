/*
 * Row of t_sys_function; the tests use is_menu values "Y", "N" or null, with sort ordering menus.
 */
using JALDERO.DBModule;

namespace JALDERO.SysEntity
{
    /// <summary>
    /// 功能
    /// </summary>
    public class t_sys_function : BaseEntity
    {
        public string function_name { get; set; }
        public string url { get; set; }
        public string is_menu { get; set; }
        public int sort { get; set; }
    }
}
