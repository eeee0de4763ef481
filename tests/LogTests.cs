using System;
using JALDERO.Bussiness.Sys;
using JALDERO.SysEntity;
using Xunit;

namespace JALDERO.Bussiness.Sys.Tests
{
    /// <summary>
    /// 数据变更日志与角色操作日志测试
    /// </summary>
    public class LogTests
    {
        [Fact]
        public void DataLog()
        {
            Guid userId = Guid.NewGuid();
            var role = new SysRole { id = Guid.NewGuid(), role_name = "r" + userId.ToString("N") };
            var log = new BWriteDataLog();
            Assert.True(log.SaveLog(userId, role, "update"));
            Assert.True(log.SaveLog(userId, "t_x", "delete from t_x", "delete"));

            var written = log.GetEntityByCondition<t_sys_data_log>("add_user='" + userId + "' and action='update'");
            Assert.Contains(role.role_name, written.json_data);
            Assert.Equal("t_sys_role", written.entity);
            written = log.GetEntityByCondition<t_sys_data_log>("add_user='" + userId + "' and action='delete'");
            Assert.Equal("delete from t_x", written.json_data);
            Assert.Equal("t_x", written.entity);
        }

        [Fact]
        public void RoleActionLog()
        {
            Guid userId = Guid.NewGuid();
            Assert.True(BWriteActionLog.Instance.SaveLog(userId, new SysUser(), "grant", "granted"));

            var written = BWriteActionLog.Instance.GetEntityByCondition<t_sys_role_log>("add_user='" + userId + "'");
            Assert.Equal("grant", written.action);
            Assert.Equal("granted", written.role_message);
            Assert.Equal("t_sys_user", written.entity);
        }
    }
}
