/*
 * Handles SysUser records on top of BaseBussnies: it validates them, resolves login tokens, and
 * looks users up by name, by name and password, by id or by email. It also changes passwords,
 * lists a user's functions and roles, builds data-permission SQL conditions and writes login logs.
 * Queries are built by concatenating WHERE fragments. String inputs pass through EscapeSql, and
 * Guid inputs are inserted as their ToString text. Login lookup and password change share the same
 * GetMd5Hash step.
 */
using JALDERO.DBModule;
using JALDERO.DBModule.Sys;
using JALDERO.SysEntity;
using JALDERO.Common;
using System.Text;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JALDERO.Bussiness.Sys
{
    /// <summary>
    /// 用户业务逻辑层
    /// </summary>
    public class BUser : BaseBussnies
    {         
        public BUser()
        {
            // The untyped GetEntityByCondition results below are cast with "as SysUser", and
            // ChangePassword relies on Update saving whatever object entity holds.
            entity = new SysUser();
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' SQL literal, e.g. a'b
        /// becomes a''b; null stays null and concatenates as an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region 重写基类CRUD扩展
        /// <summary>
        /// Expects a SysUser. Username is checked before password, so only the first failing
        /// message comes back, and the base checks run only when both are filled.
        /// </summary>
        public override string CheckData(BaseEntity entity)
        {
            SysUser newEntity = entity as SysUser;
            if (string.IsNullOrEmpty(newEntity.username))
                return "用户名不能为空!";

            else if (string.IsNullOrEmpty(newEntity.password))
                return "密码不能为空!";

            return base.CheckData(newEntity);
        }        
        #endregion

        #region token
        /// <summary>
        /// Returns "" on success, otherwise a "code:message" string (-1 for an empty token, -2 for
        /// no live token). On failure user stays a blank SysUser. On success it is whatever the
        /// username lookup returns, which is null when no user row has that name.
        /// </summary>
        public string CheckToken(string token,out SysUser user)
        {
            user = new SysUser();

            if (string.IsNullOrEmpty(token))
                return "-1:口令不能为空;";

            var bll = new BaseBussnies();
            // Double quotes are stripped before escaping, so a quoted token still matches.
            // isnull(is_expire,'') treats a NULL flag as live; only 'Y' excludes the row.
            var thisToken = bll.GetEntityByCondition<t_sys_token>("token='" + EscapeSql(token.Replace("\"","")) + "' and isnull(is_expire,'')<>'Y'");
            if (thisToken == null)
                return "-2:口令失效;";
            
            user = bll.GetEntityByCondition<SysUser>("username='" + EscapeSql(thisToken.user_name) + "'");

            return "";
        }
        #endregion

        #region 是否已经存在
        public bool IsExist(SysUser entity)
        {
            if (GetEntityByCondition("username='" + EscapeSql(entity.username) + "'") == null)
                return false;
            else
                return true;
        }

        public bool IsExist(string LoginName)
        {
            if (GetEntityByCondition("username='" + EscapeSql(LoginName) + "'") == null)
                return false;
            else
                return true;
        }

        public bool IsExist(string LoginName, Guid userId)
        {
            // Leaves out the row with this id, so checking a user's current name against itself
            // reports no conflict.
            if (GetEntityByCondition("username='" + EscapeSql(LoginName) + "' and id!='" + userId + "'") == null)
                return false;
            else
                return true;
        }

        #endregion

        /// <summary>
        /// 是否已经过期
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public bool IsExpire(SysUser user)
        {
            // The password is compared exactly as passed, with no hashing here, and only rows with
            // is_expire=1 count.
            if (GetEntityByCondition("username='" + EscapeSql(user.username) + "' and password='" + EscapeSql(user.password) + "' and is_expire=1") == null)
                return false;
            else
                return true;
        }

        #region 登录
        public SysUser GetDatUserByLoginNameAndPwd(SysUser entity)
        {
            return GetEntityByCondition("username ='" + EscapeSql(entity.username) + "' and Password='" + EscapeSql(entity.password) + "'") as SysUser;
        }

        /// <summary>
        /// Looks up by entity.id only; the username on the passed object is ignored.
        /// </summary>
        public SysUser GetDatUserByLoginName(SysUser entity)
        {
            return GetEntityByCondition("id ='" + entity.id + "'") as SysUser;
        }        

        public SysUser GetDatUserByUName(string username)
        {
            return GetEntityByCondition("username='" + EscapeSql(username) + "'") as SysUser;
        }

        /// <summary>
        /// 根据登录名与密码获取用户
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Password"></param>
        /// <returns></returns>
        public SysUser GetDatUserByLoginNameAndPwd(string Name,string Password)
        {
            SysUser user = null;
            // If either argument is null or empty, this returns null without querying. Otherwise
            // the password is hashed with GetMd5Hash, the same step ChangePassword uses when
            // storing it.
            if (!string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(Password))
            {
                user = new SysUser();
                user.username = Name;
                user.password = Password.GetMd5Hash();
                user = GetDatUserByLoginNameAndPwd(user);
            }
            return user;
        }
        #endregion

        /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        public void ChangePassword(string username, string password)
        {
            // Empty arguments or an unknown username return silently with nothing changed.
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                SysUser user = GetDatUserByName(username);
                if (user == null)
                    return;
                user.password = password.GetMd5Hash();
                // Update saves entity, so the loaded user must be assigned first; afterwards this
                // instance's entity stays that user.
                this.entity = user;
                this.Update();
            }
        }

        #region 功能
        /// <summary>
        /// 获取用户所有功能清单
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public IList<t_sys_function> GetFunctionByUserId(Guid userId)
        {
            // The explicit "is Null" keeps rows whose is_menu is NULL, which is_menu<>'N' alone
            // would drop under SQL three-valued logic.
            return this.GetEntitysBySqlComm<t_sys_function>("Select * from v_sys_function where  user_id='" + userId +  "' and (is_menu<>'N' or is_menu is Null) order by sort");
        }

        /// <summary>
        /// 查找用户功能是否存在(以所有添加的权限为依据，因此V_SysFunction只是所有权限的视图而已)
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="functionId"></param>
        /// <returns></returns>
        public bool ExistFunction(Guid userId, Guid functionId)
        {
            // A null list and an empty list both give false; any matching row gives true.
            IList<t_sys_function> listFunction = this.GetEntitysBySqlComm<t_sys_function>("Select * from V_SysFunction where  UserID='" + userId + "' and functionId='" + functionId + "'");
            if (listFunction == null)
                return false;
            else if (listFunction.Count == 0)
                return false;
            else
                return true;

        }
        #endregion

        #region 数据权限
        /// <summary>
        /// 获取用户功能可用权限条件
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="functionID"></param>
        /// <returns></returns>
        public IList<v_sys_user_function_dataright> GetUserFunction(Guid? userID, Guid? functionID)
        {
            // A null Guid? formats as an empty string, giving user_id='' in the condition.
            return this.GetEntitys<v_sys_user_function_dataright>(string.Format("user_id='{0}' and function_id='{1}'", userID, functionID));
        }

        /// <summary>
        /// 根据UserID与functionID获取数据权限条件
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="functionID"></param>
        /// <param name="EntityName"></param>
        /// <returns></returns>
        public virtual string GetUserFunctionDataRightCondition(Guid? UserID, Guid? functionID, string EntityName)
        {
            // Builds one SQL condition by ORing a clause for each data-right row of the user and
            // function, or returns "" when GetUserFunction gives null. The t_set_entity config
            // names the entity's user and department columns. The TableInfoStruc rows list the
            // table's actual columns and serve as a fallback when a configured field is blank.
            var tableConfig = this.GetEntityByCondition<t_set_entity>("entity_name='" + EscapeSql(EntityName) + "'");
            var tableStruct=this.GetEntitys<TableInfoStruc>("TableName='"+ EscapeSql(EntityName) + "'");
            IList<v_sys_user_function_dataright> right = this.GetUserFunction(UserID, functionID);
            if (right != null)
            {
                StringBuilder sb = new StringBuilder("");
                foreach (v_sys_user_function_dataright d in right)
                {
                    // A separator goes before every row except the first. A row whose type appends
                    // nothing leaves a trailing " OR ", which is trimmed after the switch.
                    if (sb.ToString() != "")
                        sb.Append(" OR ");

                    // With no config, or a config naming neither field, each row contributes its
                    // define_condition as is (or 1=1 when blank) and skips the switch.
                    if (tableConfig == null || (String.IsNullOrEmpty(tableConfig.dept_field) && String.IsNullOrEmpty(tableConfig.user_field)))
                    {
                        sb.Append(String.IsNullOrEmpty(d.define_condition) ? " 1=1 " : d.define_condition);
                        continue;
                    }

                    // Example: rows typed "1" then "3", with user_field owner_id, yield
                    // owner_id='{UserID}'. The "3" row adds " OR " and then nothing, and the trim
                    // removes it.
                    switch (d.operate_range_type)
                    {
                        case "0": //全部
                            sb.Append(" 1=1 ");
                            break;
                        case "1"://跟自己有关
                                // Uses the configured user field. Otherwise it uses an add_user
                                // column, matched case-insensitively and only if exactly one
                                // exists, or else 1=1.
                                if (!String.IsNullOrEmpty(tableConfig.user_field))
                            {
                                sb.Append(String.Format("{1}='{0}'", UserID, tableConfig.user_field));
                                break;
                            }
                            else
                            {
                                if (tableStruct.Count(p=>p.ColName.ToLower()=="add_user") == 1)
                                    sb.Append(String.Format("add_user='{0}'", UserID));
                                else
                                    sb.Append(" 1=1 ");
                            }
                                break;
                        case "2": //本部门
                            // Limits rows to the departments ufn_get_cureent_user_depts returns
                            // for UserID. It tries the configured field, then dept_id, then
                            // department_id, and falls back to 1=1.
                            if (!String.IsNullOrEmpty(tableConfig.dept_field))
                            {
                                sb.Append(String.Format("{1} in (select id from dbo.[ufn_get_cureent_user_depts]('{0}'))", UserID, tableConfig.dept_field));
                                break;
                            }
                            else
                            {
                                if (tableStruct.Count(p => p.ColName.ToLower() == "dept_id") == 1)
                                    sb.Append(String.Format("{1} in (select id from dbo.[ufn_get_cureent_user_depts]('{0}'))", UserID, "dept_id"));
                                else if (tableStruct.Count(p => p.ColName.ToLower() == "department_id") == 1)
                                    sb.Append(String.Format("{1} in (select id from dbo.[ufn_get_cureent_user_depts]('{0}'))", UserID, "department_id"));
                                else
                                    sb.Append(" 1=1 ");
                            }
                                break;
                        case "3": //本部门向下一级
                            // Types "3" and "4", like unknown types under default, append nothing.
                            break;
                        case "4": //本部门向下所有级
                            break;
                        case "5": //所属部门(一个用户可以在多个部门，这种情况只能增加权限规则部门了)
                            // Uses the row's own dept_range list, split by ufn_split_string,
                            // instead of the user's departments. The column is cast to varchar(50)
                            // so it compares as text with the split values. The fallback order is
                            // the same as for "2".
                            if (!String.IsNullOrEmpty(tableConfig.dept_field))
                            {
                                sb.Append(String.Format("cast({1} as varchar(50)) in (select value from dbo.[ufn_split_string]('{0}'))", d.dept_range, tableConfig.dept_field));
                                break;
                            }
                            else
                            {
                                if (tableStruct.Count(p => p.ColName.ToLower() == "dept_id") == 1)
                                    sb.Append(String.Format("cast({1} as varchar(50)) in (select value from dbo.[ufn_split_string]('{0}'))", d.dept_range, "dept_id"));
                                else if (tableStruct.Count(p => p.ColName.ToLower() == "department_id") == 1)
                                    sb.Append(String.Format("cast({1} as varchar(50)) in (select value from dbo.[ufn_split_string]('{0}'))", d.dept_range, "department_id"));
                                else
                                    sb.Append(" 1=1 ");
                            }
                                break;
                        case "6": //自定SqlCondition
                            // Custom SQL is wrapped in parentheses so its own AND/OR cannot merge
                            // with the surrounding OR list.
                            if (!String.IsNullOrEmpty(d.define_condition))
                                sb.Append("(" + d.define_condition + ")");
                            else
                                sb.Append(" 1=1 ");
                            break;
                        default:
                            break;
                    }
                    // True only when this row appended nothing, and removes the separator just
                    // added.
                    if (sb.ToString().EndsWith(" OR "))
                        sb.Length -= " OR ".Length;
                }
                // Can be "" when the list is empty or when every row has type "3", "4" or an
                // unknown type.
                return sb.ToString();
            }
            return "";
        }


        #endregion

        #region 角色

        /// <summary>
        /// 获取用户角色
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public IList<SysRole> GetUserRoleByUserId(Guid userId)
        {
            return this.GetEntitysBySqlComm<SysRole>("Select * from v_sys_user_role where user_id='" + userId + "'");
        }

        /// <summary>
        /// 通过id获取
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public SysUser GetDatUserByUserId(Guid userId)
        {
            return this.GetEntityByCondition<SysUser>("id='" + userId + "'");
        }

        /// <summary>
        /// 通过用户名获取
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        public SysUser GetDatUserByName(string username)
        {
            return this.GetEntityByCondition<SysUser>("username='" + EscapeSql(username) + "'");
        }

        /// <summary>
        /// 通过EMail获取
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public SysUser GetDatUserByEmail(string email)
        {
            return this.GetEntityByCondition<SysUser>("email='" + EscapeSql(email) + "'");
        }

        /// <summary>
        /// 写入登录日志
        /// </summary>
        /// <param name="username"></param>
        /// <param name="ip"></param>
        /// <param name="message"></param>
        public void WriteLoginLog(string username, string ip,string message)
        {
            // TableName and CreateConfigDT take the same table literal, and the values are set
            // only after CreateConfigDT, so keep the name and this order in step.
            DataTableBaseEntity logentity = new DataTableBaseEntity();
            logentity.TableName = "t_sys_user_login_log";
            logentity.CreateConfigDT("t_sys_user_login_log");

            logentity.SetValue("username", username);
            logentity.SetValue("ip", ip);
            // login_time is local server time from DateTime.Now.
            logentity.SetValue("login_time", System.DateTime.Now);
            logentity.SetValue("message", message);

            Insert(logentity);
        }
        #endregion
    }

}
