/*
 * Writes data-change log rows to t_sys_data_log, built either from an entity (its ToJSON text plus
 * its table name) or from a table name and SQL text. Instance is one shared static object.
 */
using JALDERO.DBModule;
using JALDERO.DBModule.Sys;
using JALDERO.SysEntity;
using JALDERO.Common;
using System;

namespace JALDERO.Bussiness.Sys
{
    public class BWriteDataLog : BaseBussnies
    {
        public BWriteDataLog()
        {
            entity = new t_sys_data_log();
        }

        public static BWriteDataLog Instance = new BWriteDataLog();

        public Boolean SaveLog(Guid? userID, BaseEntity _entity, string dataAction)
        {
            var newEntity = new t_sys_data_log();
            newEntity.action = dataAction;
            newEntity.id = System.Guid.NewGuid();
            // A null user id is stored as Guid.Empty; the row id and add_time are generated here
            // rather than taken from the caller.
            newEntity.add_user = userID == null ? System.Guid.Empty : userID.Value;
            newEntity.json_data = _entity.ToJSON();
            newEntity.entity = _entity.GetTableName();
            newEntity.add_time = System.DateTime.Now;
            return Insert(newEntity);
        }

        public Boolean SaveLog(Guid? userID, string strtable, string SqlCommand, string dataAction)
        {
            var newEntity = new t_sys_data_log();
            newEntity.action = dataAction;
            newEntity.id = System.Guid.NewGuid();
            newEntity.add_user = userID == null ? System.Guid.Empty : userID.Value;
            // The SQL text itself goes into json_data, so that column holds JSON or SQL depending
            // on which overload wrote it.
            newEntity.json_data = SqlCommand;
            newEntity.entity = strtable;
            newEntity.add_time = System.DateTime.Now;
            return Insert(newEntity);
        }
    }

}
