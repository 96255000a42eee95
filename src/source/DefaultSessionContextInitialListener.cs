/*
 * Fills a newly created session context with defaults and organisation data. InitialContext sets a
 * fallback language when none is set. If a global org-context loader is registered, it loads the
 * org context for the context's user code and copies the user name, the user ID and the org
 * context itself into the session; otherwise it may log a warning. The other listener callbacks do
 * nothing.
 */
using System;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Common.Context;
using VALRELIO.Services.Identification.Context;

namespace VALRELIO.Services.Identification
{
    class DefaultSessionContextInitialListener : ISessionContextInitialListener
    {
        #region ISessionContextInitialListener 成员

        public void InitialContext(SessionContext context)
        {
            // Zero or negative language IDs count as unset; 2052 is the ID the code marks as CHS.
            if (context.LangID <= 0)
            {
                context.InitSetLangID(2052/*CHS*/);
            }

            var logger = VALRELIOLogManager.GetLogger(typeof(DefaultSessionContextInitialListener));
            if (OrgContext.OrgContextLoader != null)
            {
                OrgContext org = OrgContext.OrgContextLoader.LoadUserOrgContext(context.UserCode);
                if (org != null)
                {
                    if (string.IsNullOrEmpty(context.UserID))
                    {
                        var dbid = org.UserID;
                    }
                    // The loaded org context is stamped with the current UTC time before it is
                    // attached to the session.
                    org.LastUpdateTime = DateTime.UtcNow;
                    context.InitSetUserName(org.UserName);
                    context.InitSetUserID(org.UserID.ToString());
                    context.InitSetUserOrgContext(org);

                }
                else
                {
                    // A null result leaves the session's user name and ID as they were and only
                    // logs the context key.
                    logger.WriteTraceLog(LogLevel.TraceWarning, m => m("用户会话上下文 DefaultSessionContextInitialListener.InitialContext fail:  ContextKey={0},return orgCtx is null", context.ContextKey));
                }

            }
            else
            {
                // Without a loader, a warning is logged only when the context has no user ID; a
                // context that already has one passes silently.
                if (string.IsNullOrEmpty(context.UserID))
                {
                    logger.WriteTraceLog(LogLevel.TraceWarning, "用户会话上下文 DefaultSessionContextInitialListener.InitialContext fail: OrgContext.OrgContextLoader is null");
                }
            }

        }


        public bool Priority
        {
            get { return true; }
        }

        public void UninitialContext(SessionContext context)
        {

        }

        public void ContextLoaded(SessionContext context)
        {

        }

        public void ContextUnloaded(string contextUserCode, string contextKey, int unloadReason)
        {

        }

        public void ContextUpdated(SessionContext context)
        {

        }

        #endregion
    }
}
