/*
 * Simulates one authenticated web request in a console process so the session context can be
 * exercised without a web server. It sets AppDomain hosting data and builds an HttpContext with a
 * session cookie and a principal named by the first argument. Only after that is the session
 * initialized from a token; the program then prints the user fields, round-trips the second
 * argument as a session value, reads department names through the runtime adapter, and signs out.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Web;

using VALRELIO.Runtime.Common.Context;
using VALRELIO.Services.Identification.Context;

namespace VALRELIO.Services.Identification.Example
{
    /// <summary>
    /// 像 Web 应用一样使用用户会话上下文：登录、当前用户上下文、会话数据、运行时会话、退出
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // A user code and a session value are both needed; otherwise it prints usage and
            // returns exit code 1.
            if (args.Length < 2)
            {
                Console.WriteLine("usage: mono VALRELIO.Services.Identification.Context.Example.exe USER-CODE SESSION-VALUE");
                return 1;
            }

            // Web 服务器的部分：System.Web 的宿主数据，以及该用户一次已验证请求的 HttpContext
            AppDomain domain = AppDomain.CurrentDomain;
            domain.SetData(".appVPath", "/");
            domain.SetData(".appPath", domain.BaseDirectory);
            domain.SetData(".hostingVirtualPath", "/");
            // The install directory is the folder holding the assembly that defines object.
            domain.SetData(".hostingInstallDir", Path.GetDirectoryName(typeof(object).Assembly.Location));
            var request = new HttpRequest("", "http://localhost/", "");
            // A new GUID in N format (32 hex digits, no hyphens) is the session id, so each run
            // gets a fresh session.
            request.Cookies.Add(new HttpCookie("ASP.NET_SessionId", Guid.NewGuid().ToString("N")));
            HttpContext.Current = new HttpContext(request, new HttpResponse(new StringWriter()));
            // The identity name equals the user code, with an empty role list.
            HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(args[0]), new string[0]);

            // The user code doubles as the user name in the token.
            SessionContext.Initial(new BasicUserToken { UserCode = args[0], UserName = args[0] });
            SessionContext current = SessionContext.Current;
            Console.WriteLine("UserCode:     {0}", current.UserCode);
            Console.WriteLine("UserName:     {0}", current.UserName);
            Console.WriteLine("UserID:       {0}", current.UserID);
            Console.WriteLine("LangID:       {0}", current.LangID);
            Console.WriteLine("ContextKey:   {0}", current.ContextKey);
            OrgContext org = current.UserOrgContext;
            Console.WriteLine("Department:   {0}", org == null ? "(none)" : org.DeptId + " " + org.DeptName);

            current["value"] = args[1];
            Console.WriteLine("Session value: {0}", SessionContext.Current["value"]);

            VALRELIO.Runtime.Common.Context.SessionContext runtime = DataContextManager.SessionAdapter.GetSessionContext();
            Console.WriteLine("Runtime DeptName:     {0}", runtime.GetDeptName() ?? "(none)");
            Console.WriteLine("Runtime DeptFullName: {0}", runtime.GetDeptFullName() ?? "(none)");

            // After signing out, the program reports whether Current is null and returns 0.
            current.SignOut();
            Console.WriteLine("Signed out, Current is null: {0}", SessionContext.Current == null);
            return 0;
        }
    }
}
