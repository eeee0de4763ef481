/*
 * xUnit tests for BUser against a live PostgreSQL database reached through
 * BaseBussnies.ConnectionString. Each test creates its own rows under random GUID-based names, so
 * tests need no cleanup and do not depend on one another. Entity rows go in through bUser.Insert,
 * while Sql writes and reads rows that have no entity class, such as user-role links,
 * role-function grants and the login log. The expected values pin down BUser's results: hashed
 * sign-in, token error strings, menu order, and the data-right SQL built for each range type.
 */
using System;
using System.Linq;
using JALDERO.Bussiness.Sys;
using JALDERO.Common;
using JALDERO.DBModule;
using JALDERO.SysEntity;
using Npgsql;
using Xunit;

namespace JALDERO.Bussiness.Sys.Tests
{
    /// <summary>
    /// 用户业务逻辑层测试(数据库由db/start.sh建立)
    /// </summary>
    public class BUserTests
    {
        /// <summary>
        /// xUnit creates a new test-class instance for each test, so every test gets a fresh BUser.
        /// </summary>
        private readonly BUser bUser = new BUser();

        #region 准备数据
        /// <summary>
        /// 执行带位置参数($1, $2...)的SQL, 返回第一行第一列
        /// </summary>
        private static object Sql(string sql, params object[] values)
        {
            using (var conn = new NpgsqlConnection(BaseBussnies.ConnectionString))
            {
                conn.Open();
                var cmd = new NpgsqlCommand(sql, conn);
                foreach (var value in values)
                    cmd.Parameters.Add(new NpgsqlParameter { Value = value ?? DBNull.Value });
                // Returns the first column of the first row, or null for statements that return no
                // rows, such as inserts.
                return cmd.ExecuteScalar();
            }
        }

        private static string NewName()
        {
            // The "n" prefix makes the name start with a letter, so it also works as a table name
            // in create table. "N" formatting gives 32 hex digits without hyphens.
            return "n" + Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// 添加一个名字唯一的用户, 密码存为MD5
        /// </summary>
        private SysUser AddUser(string password = "secret", int isExpire = 0)
        {
            var user = new SysUser { id = Guid.NewGuid(), username = NewName(), password = password.GetMd5Hash(), email = NewName() + "@test", is_expire = isExpire };
            Assert.True(bUser.Insert(user));
            return user;
        }

        private SysRole AddRole(SysUser user)
        {
            var role = new SysRole { id = Guid.NewGuid(), role_name = NewName() };
            Assert.True(bUser.Insert(role));
            Sql("insert into t_sys_user_role (user_id, role_id) values ($1, $2)", user.id, role.id);
            return role;
        }

        private static void Grant(SysRole role, Guid functionId, string rangeType, string condition)
        {
            // No column list is given, so the values follow the table's column order: role,
            // function, range type, condition, and the department list 'd1,d2' that the type-5
            // case expects.
            Sql("insert into t_sys_role_function values ($1, $2, $3, $4, 'd1,d2')", role.id, functionId, rangeType, condition);
        }

        private t_sys_function AddFunction(SysRole role, string isMenu, int sort, Guid id)
        {
            var function = new t_sys_function { id = id, function_name = NewName(), url = "/f", is_menu = isMenu, sort = sort };
            Assert.True(bUser.Insert(function));
            if (role != null)
                Grant(role, function.id, "0", null);
            return function;
        }
        #endregion

        [Fact]
        public void SignIn()
        {
            var user = AddUser();
            // Sign-in takes the plain password and matches it against the stored hash; a wrong
            // password or an empty name gives null.
            Assert.Equal(user.id, bUser.GetDatUserByLoginNameAndPwd(user.username, "secret").id);
            Assert.Null(bUser.GetDatUserByLoginNameAndPwd(user.username, "wrong"));
            Assert.Null(bUser.GetDatUserByLoginNameAndPwd("", "secret"));
        }

        [Fact]
        public void CheckToken()
        {
            var user = AddUser();
            string live = NewName(), expired = NewName();
            bUser.Insert(new t_sys_token { id = Guid.NewGuid(), token = live, user_name = user.username });
            bUser.Insert(new t_sys_token { id = Guid.NewGuid(), token = expired, user_name = user.username, is_expire = "Y" });

            // A token wrapped in double quotes still matches, and the out parameter receives its
            // user.
            Assert.Equal("", bUser.CheckToken("\"" + live + "\"", out SysUser found));
            Assert.Equal(user.id, found.id);
            Assert.Equal("-1:口令不能为空;", bUser.CheckToken("", out found));
            Assert.Equal("-2:口令失效;", bUser.CheckToken(NewName(), out found));
            // An unknown token and a token with is_expire "Y" give the same -2 message.
            Assert.Equal("-2:口令失效;", bUser.CheckToken(expired, out found));
        }

        [Fact]
        public void UserChecks()
        {
            var user = AddUser();
            Assert.True(bUser.IsExist(user));
            Assert.True(bUser.IsExist(user.username));
            Assert.False(bUser.IsExist(NewName()));
            // With an id, the name counts as taken only by a different user: the user's own id
            // gives false and any other id gives true.
            Assert.False(bUser.IsExist(user.username, user.id));
            Assert.True(bUser.IsExist(user.username, Guid.NewGuid()));

            Assert.True(bUser.IsExpire(AddUser(isExpire: 1)));
            Assert.False(bUser.IsExpire(user));
        }

        [Fact]
        public void LookUps()
        {
            var user = AddUser();
            Assert.Equal(user.username, bUser.GetDatUserByUserId(user.id).username);
            Assert.Equal(user.id, bUser.GetDatUserByName(user.username).id);
            Assert.Equal(user.id, bUser.GetDatUserByEmail(user.email).id);
        }

        [Fact]
        public void ChangePassword()
        {
            var user = AddUser("old");
            bUser.ChangePassword(user.username, "new");
            Assert.NotNull(bUser.GetDatUserByLoginNameAndPwd(user.username, "new"));
            Assert.Null(bUser.GetDatUserByLoginNameAndPwd(user.username, "old"));

            string absent = NewName();
            // Changing the password of a missing user does not create that user.
            bUser.ChangePassword(absent, "new");
            Assert.False(bUser.IsExist(absent));
        }

        [Fact]
        public void CheckData()
        {
            // Username is checked before password, and no database access is needed.
            Assert.Equal("用户名不能为空!", bUser.CheckData(new SysUser { password = "p" }));
            Assert.Equal("密码不能为空!", bUser.CheckData(new SysUser { username = "u" }));
            Assert.Equal("", bUser.CheckData(new SysUser { username = "u", password = "p" }));
        }

        [Fact]
        public void Menu()
        {
            var user = AddUser();
            var role = AddRole(user);
            // ids[0] sorts before ids[1]. The function with the smaller id gets sort 2, so the
            // expected order first, second shows that menus are ordered by sort, not id. A null
            // is_menu counts as a menu, while "N" and an ungranted function are left out.
            var ids = new[] { Guid.NewGuid(), Guid.NewGuid() }.OrderBy(id => id.ToString()).ToArray();
            var second = AddFunction(role, "Y", 2, ids[0]);
            var first = AddFunction(role, null, 1, ids[1]);
            AddFunction(role, "N", 0, Guid.NewGuid());
            var other = AddFunction(null, "Y", 0, Guid.NewGuid());

            Assert.Equal(new[] { first.id, second.id }, bUser.GetFunctionByUserId(user.id).Select(f => f.id));
            Assert.True(bUser.ExistFunction(user.id, first.id));
            Assert.False(bUser.ExistFunction(user.id, other.id));
        }

        [Fact]
        public void Roles()
        {
            var user = AddUser();
            var names = new[] { AddRole(user).role_name, AddRole(user).role_name }.OrderBy(n => n);
            Assert.Equal(names, bUser.GetUserRoleByUserId(user.id).Select(r => r.role_name).OrderBy(n => n));
        }

        [Fact]
        public void DataRights()
        {
            var user = AddUser();
            Guid functionId = Guid.NewGuid();
            Grant(AddRole(user), functionId, "6", "a=1");
            Grant(AddRole(user), functionId, "6", "b=2");
            Grant(AddRole(user), Guid.NewGuid(), "6", "c=3");

            // Two roles granting the same function give two rows; the grant on another function is
            // not counted.
            Assert.Equal(2, bUser.GetUserFunction(user.id, functionId).Count);
            // The conditions are joined with " OR " in no fixed order, so they are sorted before
            // comparing.
            Assert.Equal(new[] { "a=1", "b=2" }, bUser.GetUserFunctionDataRightCondition(user.id, functionId, NewName()).Split(" OR ").OrderBy(c => c));

            // 不加条件的规则(本部门向下一级)也不留下OR
            string entityName = NewName();
            bUser.Insert(new t_set_entity { id = Guid.NewGuid(), entity_name = entityName, user_field = "owner" });
            var role = AddRole(user);
            functionId = Guid.NewGuid();
            Grant(role, functionId, "6", "a=1");
            Grant(role, functionId, "3", null);
            Grant(role, functionId, "6", "b=2");
            // Once a t_set_entity row exists, each type-6 condition is wrapped in parentheses,
            // unlike the bare conditions above.
            Assert.Equal(new[] { "(a=1)", "(b=2)" }, bUser.GetUserFunctionDataRightCondition(user.id, functionId, entityName).Split(" OR ").OrderBy(c => c));
        }

        /// <summary>
        /// 数据权限条件的各分支: 每个实体是一张新表(含add_user与dept_id列), 有字段配置时写入t_set_entity
        /// </summary>
        [Theory]
        [InlineData(null, null, "1", "a=1", "a=1")]
        [InlineData(null, null, "1", null, " 1=1 ")]
        [InlineData("owner", null, "0", null, " 1=1 ")]
        [InlineData("owner", null, "1", null, "owner='{0}'")]
        [InlineData(null, "dept", "1", null, "add_user='{0}'")]
        [InlineData(null, "dept", "2", null, "dept in (select id from dbo.[ufn_get_cureent_user_depts]('{0}'))")]
        [InlineData("owner", null, "2", null, "dept_id in (select id from dbo.[ufn_get_cureent_user_depts]('{0}'))")]
        [InlineData(null, "dept", "5", null, "cast(dept as varchar(50)) in (select value from dbo.[ufn_split_string]('d1,d2'))")]
        [InlineData("owner", null, "6", "x>1", "(x>1)")]
        [InlineData("owner", null, "6", null, " 1=1 ")]
        public void DataRightConditionBranches(string userField, string deptField, string rangeType, string condition, string expected)
        {
            var user = AddUser();
            Guid functionId = Guid.NewGuid();
            string entityName = NewName();
            // Each case gets a fresh table holding the add_user and dept_id columns that some
            // expected conditions name.
            Sql("create table " + entityName + " (add_user uuid, dept_id uuid)");
            if (userField != null || deptField != null)
                bUser.Insert(new t_set_entity { id = Guid.NewGuid(), entity_name = entityName, user_field = userField, dept_field = deptField });
            Grant(AddRole(user), functionId, rangeType, condition);

            // {0} becomes the user id. Without a t_set_entity row, the grant's condition comes
            // back unchanged, or " 1=1 " when it is null. Type 0 gives " 1=1 ". Type 1 filters on
            // user_field, or on add_user when only dept_field is set. Type 2 uses dept_id when
            // only user_field is set, and dept_field otherwise. Type 5 uses the grant's 'd1,d2'
            // list. Type 6 wraps the condition in parentheses, or gives " 1=1 ".
            Assert.Equal(string.Format(expected, user.id), bUser.GetUserFunctionDataRightCondition(user.id, functionId, entityName));
        }

        [Fact]
        public void WriteLoginLog()
        {
            string name = NewName();
            bUser.WriteLoginLog(name, "localhost", "login");
            // ip and message are read back joined by one space, found by the unique username.
            Assert.Equal("localhost login", Sql("select ip || ' ' || message from t_sys_user_login_log where username = $1", name));
        }
    }
}
