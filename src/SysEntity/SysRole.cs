/*
 * Role row; GetTableName maps this class to t_sys_role.
 */
using JALDERO.DBModule;

namespace JALDERO.SysEntity
{
    /// <summary>
    /// 角色
    /// </summary>
    public class SysRole : BaseEntity
    {
        public string role_name { get; set; }
    }
}
