/*
 * Tests for BWriteDataLog and BWriteActionLog. Each test writes a log row, reads it back through
 * GetEntityByCondition on the log entity class, and checks the action, the stored message, JSON or
 * SQL, and the recorded table name. SaveTogether runs two SaveLog calls on the shared Instance at
 * the same moment, with MeetingEntity holding each call inside GetTableName until the other
 * arrives. Each row is then looked up by its own user ID and must name t_meeting.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JALDERO.Bussiness.Sys;
using JALDERO.DBModule;
using JALDERO.SysEntity;
using Xunit;

namespace JALDERO.Bussiness.Sys.Tests
{
    /// <summary>
    /// 数据变更日志与角色操作日志测试
    /// </summary>
    public class LogTests
    {
        /// <summary>
        /// 取表名时等另一个线程也取到表名的实体, 使两次写日志同时进行到一半
        /// </summary>
        private class MeetingEntity : BaseEntity
        {
            public Barrier Meeting;

            public override string GetTableName()
            {
                // Each thread blocks here until the other also calls GetTableName; after 10
                // seconds it goes on alone, so the test cannot hang forever.
                Meeting.SignalAndWait(TimeSpan.FromSeconds(10));
                return "t_meeting";
            }
        }

        /// <summary>
        /// 两个线程同时写日志, 各用自己的用户ID, 返回这两个ID
        /// </summary>
        private static Guid[] SaveTogether(Func<Guid, BaseEntity, bool> save)
        {
            var meeting = new Barrier(2);
            var userIds = new[] { Guid.NewGuid(), Guid.NewGuid() };
            // Both tasks start at once, each with its own entity, and the two entities share one
            // Barrier.
            var saves = userIds.Select(userId => Task.Run(() => save(userId, new MeetingEntity { Meeting = meeting }))).ToArray();
            // Result waits for each task and rethrows any failure inside an AggregateException.
            Assert.All(saves, s => Assert.True(s.Result));
            return userIds;
        }

        [Fact]
        public void DataLog()
        {
            Guid userId = Guid.NewGuid();
            var role = new SysRole { id = Guid.NewGuid(), role_name = "r" + userId.ToString("N") };
            var log = new BWriteDataLog();
            Assert.True(log.SaveLog(userId, role, "update"));
            Assert.True(log.SaveLog(userId, "t_x", "delete from t_x", "delete"));

            // The user id is new in this test, so the condition finds only the rows written here.
            var written = log.GetEntityByCondition<t_sys_data_log>("add_user='" + userId + "' and action='update'");
            Assert.Contains(role.role_name, written.json_data);
            // The entity overload records the entity's table name. The string overload stores the
            // given name and SQL as they are.
            Assert.Equal("t_sys_role", written.entity);
            written = log.GetEntityByCondition<t_sys_data_log>("add_user='" + userId + "' and action='delete'");
            Assert.Equal("delete from t_x", written.json_data);
            Assert.Equal("t_x", written.entity);

            foreach (Guid id in SaveTogether((id, entity) => BWriteDataLog.Instance.SaveLog(id, entity, "together")))
                Assert.Equal("t_meeting", log.GetEntityByCondition<t_sys_data_log>("add_user='" + id + "'").entity);
        }

        [Fact]
        public void RoleActionLog()
        {
            Guid userId = Guid.NewGuid();
            // A default SysUser is enough; only its table name, t_sys_user, is checked.
            Assert.True(BWriteActionLog.Instance.SaveLog(userId, new SysUser(), "grant", "granted"));

            var written = BWriteActionLog.Instance.GetEntityByCondition<t_sys_role_log>("add_user='" + userId + "'");
            Assert.Equal("grant", written.action);
            Assert.Equal("granted", written.role_message);
            Assert.Equal("t_sys_user", written.entity);

            foreach (Guid id in SaveTogether((id, entity) => BWriteActionLog.Instance.SaveLog(id, entity, "grant", "together")))
                Assert.Equal("t_meeting", BWriteActionLog.Instance.GetEntityByCondition<t_sys_role_log>("add_user='" + id + "'").entity);
        }
    }
}
