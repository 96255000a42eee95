/*
 * Test host support. WebRequest fakes one ASP.NET request under Mono's System.Web by setting
 * HttpContext.Current with a principal and a new session cookie. RecordingListener and
 * PriorityListener log listener calls to one static list, and LogRecorder keeps every trace
 * message. Tests run one at a time because they share these lists and the cached contexts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Web;

using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VALRELIO.Services.Identification.Tests
{
    /// <summary>
    /// Web 服务器的部分：Mono System.Web 需要的宿主数据，以及一次请求的 HttpContext.Current
    /// </summary>
    internal static class WebRequest
    {
        static WebRequest()
        {
            // These hosting values are set once per domain, before Begin builds any request
            // object.
            AppDomain domain = AppDomain.CurrentDomain;
            domain.SetData(".appVPath", "/");
            domain.SetData(".appPath", domain.BaseDirectory);
            domain.SetData(".hostingVirtualPath", "/");
            domain.SetData(".hostingInstallDir", Path.GetDirectoryName(typeof(object).Assembly.Location));
            // 测试程序域没有入口程序集：像 Mono 的 ASP.NET 宿主一样，让 System.Web 读取应用目录下的 Web.config
            domain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
        }

        /// <summary>
        /// 开始一次新会话的请求；userName 为空字符串时请求未经身份验证
        /// </summary>
        public static void Begin(string userName)
        {
            var request = new HttpRequest("", "http://localhost/", "");
            // A fresh random session id on each call makes each Begin a new session.
            request.Cookies.Add(new HttpCookie("ASP.NET_SessionId", Guid.NewGuid().ToString("N")));
            var context = new HttpContext(request, new HttpResponse(new StringWriter()));
            // GenericIdentity reports IsAuthenticated as false for an empty name, which is how an
            // empty userName makes the request anonymous.
            context.User = new GenericPrincipal(new GenericIdentity(userName), new string[0]);
            HttpContext.Current = context;
            // Clearing here lets each test see only the listener calls of its own request.
            RecordingListener.Calls.Clear();
        }
    }

    /// <summary>
    /// 在 userInitialListener 节中注册，记录各次调用
    /// </summary>
    public class RecordingListener : ISessionContextInitialListener
    {
        /// <summary>
        /// This list is shared by both listener classes. Each entry reads TypeName.Call:userCode,
        /// and GetType() gives the subclass name, for example PriorityListener.InitialContext:bob.
        /// </summary>
        public static readonly List<string> Calls = new List<string>();

        public virtual bool Priority
        {
            get { return false; }
        }

        public void InitialContext(SessionContext context)
        {
            Record("InitialContext", context.UserCode);
        }

        public void UninitialContext(SessionContext context)
        {
            Record("UninitialContext", context.UserCode);
        }

        public void ContextLoaded(SessionContext context)
        {
            Record("ContextLoaded", context.UserCode);
        }

        public void ContextUnloaded(string contextUserCode, string contextKey, int unloadReason)
        {
            Record("ContextUnloaded", contextUserCode);
        }

        public void ContextUpdated(SessionContext context)
        {
        }

        private void Record(string call, string userCode)
        {
            Calls.Add(GetType().Name + "." + call + ":" + userCode);
        }
    }

    /// <summary>
    /// Differs only in Priority, which the tests expect to put it first on InitialContext and after
    /// the other listener on the later calls.
    /// </summary>
    public class PriorityListener : RecordingListener
    {
        public override bool Priority
        {
            get { return true; }
        }
    }

    /// <summary>
    /// 在 system.diagnostics 中注册，保存写入 Trace 的日志
    /// </summary>
    public class LogRecorder : TraceListener
    {
        public static readonly List<string> Lines = new List<string>();

        public override void Write(string message)
        {
            Lines.Add(message);
        }

        public override void WriteLine(string message)
        {
            Lines.Add(message);
        }
    }
}
