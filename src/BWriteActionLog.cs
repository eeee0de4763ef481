/*
 * Records role-action log rows in t_sys_role_log, each holding the action, the acting user, a role
 * message and the affected entity's table name. Instance is one shared static object.
 */
using JALDERO.DBModule;
using JALDERO.DBModule.Sys;
using JALDERO.SysEntity;
using JALDERO.Common;
using System;

namespace JALDERO.Bussiness.Sys
{
    public class BWriteActionLog : BaseBussnies
    {
        public BWriteActionLog()
        {
            entity = new t_sys_role_log();
        }

        public static BWriteActionLog Instance = new BWriteActionLog();
        
        public Boolean SaveLog(Guid? userID, BaseEntity _entity, string dataAction,string roleMessage)
        {
            var newEntity = new t_sys_role_log();
            newEntity.action = dataAction;
            newEntity.id = System.Guid.NewGuid();
            // A missing user id is stored as Guid.Empty; the id and time are generated here, and
            // Insert's result is returned.
            newEntity.add_user = userID == null ? System.Guid.Empty : userID.Value;
            newEntity.role_message = roleMessage;
            newEntity.entity = _entity.GetTableName();
            newEntity.add_time = System.DateTime.Now;
            return Insert(newEntity);
        }

    }

}
