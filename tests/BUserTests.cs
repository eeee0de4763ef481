using System;
using JALDERO.Bussiness.Sys;
using JALDERO.Common;
using JALDERO.SysEntity;
using Xunit;

namespace JALDERO.Bussiness.Sys.Tests
{
    /// <summary>
    /// 用户业务逻辑层测试(数据库由db/start.sh建立)
    /// </summary>
    public class BUserTests
    {
        private readonly BUser bUser = new BUser();

        /// <summary>
        /// 添加一个名字唯一的用户, 密码存为MD5
        /// </summary>
        private SysUser AddUser(string password = "secret", int isExpire = 0)
        {
            var user = new SysUser { id = Guid.NewGuid(), username = "u" + Guid.NewGuid().ToString("N"), password = password.GetMd5Hash(), email = Guid.NewGuid() + "@test", is_expire = isExpire };
            Assert.True(bUser.Insert(user));
            return user;
        }

        [Fact]
        public void SignIn()
        {
            var user = AddUser();
            Assert.Equal(user.id, bUser.GetDatUserByLoginNameAndPwd(user.username, "secret").id);
            Assert.Null(bUser.GetDatUserByLoginNameAndPwd(user.username, "wrong"));
            Assert.Null(bUser.GetDatUserByLoginNameAndPwd("", "secret"));
        }
    }
}
