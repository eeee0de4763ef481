/*
 * Row of t_sys_token; is_expire is a string, and the tests mark expired tokens with "Y".
 */
using JALDERO.DBModule;

namespace JALDERO.SysEntity
{
    /// <summary>
    /// 口令
    /// </summary>
    public class t_sys_token : BaseEntity
    {
        public string token { get; set; }
        public string user_name { get; set; }
        public string is_expire { get; set; }
    }
}
