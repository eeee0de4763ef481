/*
 * User row in t_sys_user. Callers store password as its MD5 hex; is_expire 1 marks an expired
 * user.
 */
using JALDERO.DBModule;

namespace JALDERO.SysEntity
{
    /// <summary>
    /// 用户
    /// </summary>
    public class SysUser : BaseEntity
    {
        public string username { get; set; }
        public string password { get; set; }
        public string email { get; set; }
        public int is_expire { get; set; }
    }
}
