/*
 * Console demo of BUser: given a name and a password, it adds the user if the name is free,
 * storing the MD5 hash of the password, then looks the user up with the right and with a wrong
 * password, and writes one login log row.
 */
using System;
using JALDERO.Bussiness.Sys;
using JALDERO.Common;
using JALDERO.SysEntity;

namespace JALDERO.Example
{
    /// <summary>
    /// 示例: 添加用户, 登录, 写入登录日志
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: dotnet run --project example -- NAME PASSWORD");
                return;
            }
            string name = args[0], password = args[1];
            var bUser = new BUser();

            if (bUser.IsExist(name))
                Console.WriteLine("IsExist: user " + name + " is already there");
            else
                Console.WriteLine("Insert: added user " + name + ": " + bUser.Insert(new SysUser { id = Guid.NewGuid(), username = name, password = password.GetMd5Hash() }));

            // The plain password is passed here. A user that already existed with a different
            // password prints null.
            SysUser user = bUser.GetDatUserByLoginNameAndPwd(name, password);
            Console.WriteLine("GetDatUserByLoginNameAndPwd: " + (user == null ? "null" : "found " + user.username + " (" + user.id + ")"));

            user = bUser.GetDatUserByLoginNameAndPwd(name, password + "-wrong");
            Console.WriteLine("GetDatUserByLoginNameAndPwd with a wrong password: " + (user == null ? "null" : "found " + user.username));

            bUser.WriteLoginLog(name, "localhost", "login");
            Console.WriteLine("WriteLoginLog: wrote username " + name + ", ip localhost, message login");
        }
    }
}
