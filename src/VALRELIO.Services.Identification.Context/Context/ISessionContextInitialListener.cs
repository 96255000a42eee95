/*
 * Callbacks a listener receives as a session context is initialised, uninitialised, loaded,
 * updated or unloaded. An unload passes only the user code, key and numeric reason.
 */
using VALRELIO.Runtime.Common.Logging;

namespace VALRELIO.Services.Identification
{
    public interface ISessionContextInitialListener
    {
        void InitialContext(SessionContext context);
        void UninitialContext(SessionContext context);
        void ContextLoaded(SessionContext context);
        void ContextUnloaded(string contextUserCode, string contextKey, int unloadReason);
        void ContextUpdated(SessionContext context);
        bool Priority { get; }
    }
}
