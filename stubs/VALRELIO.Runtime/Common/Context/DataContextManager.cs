// Stand-in for the VALRELIO platform runtime: only the members this library calls.
namespace VALRELIO.Runtime.Common.Context
{
    /// <summary>
    /// 由应用提供的当前用户运行时会话
    /// </summary>
    public interface ISessionContextAdapter2
    {
        SessionContext GetSessionContext();
        string GetSessionKey();
        SessionContext GetSessionContext(long userId, string userCode);
    }

    /// <summary>
    /// 保存应用注册的会话适配器，数据访问代码由此取得当前用户的运行时会话
    /// </summary>
    public static class DataContextManager
    {
        private static ISessionContextAdapter2 _sessionAdapter;

        public static ISessionContextAdapter2 SessionAdapter
        {
            get { return _sessionAdapter; }
        }

        public static void SetSessionAdapter(ISessionContextAdapter2 adapter)
        {
            _sessionAdapter = adapter;
        }
    }
}
