/*
 * Adapts the current user session into a runtime session context. Both GetSessionContext overloads
 * get a user session, copy its organisation data into that session's internal context through
 * InitiRuntimeSessionContext, and return the internal context. GetSessionKey turns the current
 * user code into a cache key.
 */
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Common.Context;
using System.Globalization;

namespace VALRELIO.Services.Identification.Context
{
  class RuntimeSessionContextAdapter:ISessionContextAdapter2
    {
        //获取资料库用户会话
        #region ISessionContextAdapter 成员

        public VALRELIO.Runtime.Common.Context.SessionContext GetSessionContext()
        {
            var userSessionContext = SessionContext.Current;
            // With no current user session there is nothing to adapt, so callers get null and no
            // context values are written.
            if (userSessionContext == null)
            {
                return null;
            }
            InitiRuntimeSessionContext(userSessionContext);
            return userSessionContext.InternalContext;
        }


        public string GetSessionKey()
        {
            var userCode = SessionContext.GetCurrentUserCode();
            return SessionContext.GetSessionContextCacheKey(userCode);
        }

        public VALRELIO.Runtime.Common.Context.SessionContext GetSessionContext(long userId, string userCode)
        {

            // The session is built just from the given id, code and the thread's current culture
            // LCID, with an empty second argument.
            var userSessionContext = new SessionContext(userCode, "", userId.ToString(), System.Globalization.CultureInfo.CurrentCulture.LCID);
            try
            {
                //初始化对组织机构、用户信息的绑定
                SessionContextInitialListenerManager.Instance.ProcessContextInitial(userSessionContext);
                InitiRuntimeSessionContext(userSessionContext);
                return userSessionContext.InternalContext;
            }
            finally
            {
                // Uninitialisation runs in finally, so the listener bindings made above are
                // released even when initialisation or copying throws.
                SessionContextInitialListenerManager.Instance.ProcessContextUninitial(userSessionContext);
            }
        }




        static VALRELIO.Runtime.Common.Context.SessionContext InitiRuntimeSessionContext(SessionContext session)
        {
            
            var Context= session.InternalContext ;
            var orgctx = session.UserOrgContext;
            // Without an organisation context, the OrgContext entry is set to null and the stored
            // hash is not checked.
            if (orgctx == null)
            {
                Context.SetValue("OrgContext", null);
                return Context;
            }
            // The organisation context's hash code is kept under these paths, so the copy runs
            // only when it changes. For example, a missing value reads as 0, a hash of 12345
            // differs, and the fields are copied and 12345 is stored.
            string[] paths = new string[] { "Org$Context", "Org$Context$Cache$Code" };
            object codeobj = Context.GetValue(paths);
            int code = codeobj == null ? 0 : (int)codeobj;
            if (code != orgctx.GetHashCode())
            {
                Context.SetDeptId(orgctx.DeptId);
                Context.SetDeptName(orgctx.DeptName);
                Context.SetDeptFullName(orgctx.DeptFullName);
                var _ = orgctx.OrgInfo; //触发orginfo加载
                Context.SetOrgInfo(orgctx.OrgInfo);
                Context.SetValue(paths, orgctx.GetHashCode());
            }
            return Context;
        }

        #endregion
    }
}
