/*
 * Tests the identification SessionContext. They cover how Initial builds a context from a user
 * token, caches it under a key made from the user code, and runs the registered listeners in
 * priority order. They also cover how Current finds that context for the request's user, along
 * with per-session data, preferences and sign-out. Each test starts its own request through
 * WebRequest.Begin.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;

using VALRELIO.Services.Identification.Context;
using Xunit;

namespace VALRELIO.Services.Identification.Tests
{
    public class SessionContextTests
    {
        [Fact]
        public void Initial_KeepsTokenIdentity_CachesContext_AndRunsListeners()
        {
            WebRequest.Begin("carol");
            // The user code carol is expected to have no org data, so the token's name and id stay
            // and UserOrgContext is null.
            var context = SessionContext.Initial(new BasicUserToken { UserCode = "carol", UserName = "Carol", UserID = "7", LangID = 0 });

            Assert.Equal(new[] { "carol", "Carol", "7" }, new[] { context.UserCode, context.UserName, context.UserID });
            Assert.Equal(2052, context.LangID);
            Assert.Null(context.UserOrgContext);
            Assert.Equal(SessionContext.GetSessionContextCacheKey("carol"), context.ContextKey);
            Assert.Equal("carol", SessionContext.UserCodeFromSessionContextCacheKey(context.ContextKey));
            Assert.Same(context, MemoryCache.Default.Get(context.ContextKey));
            // Priority listeners are expected first for InitialContext and last for ContextLoaded,
            // so they wrap the others.
            Assert.Equal(new[]
            {
                "PriorityListener.InitialContext:carol",
                "RecordingListener.InitialContext:carol",
                "RecordingListener.ContextLoaded:carol",
                "PriorityListener.ContextLoaded:carol"
            }, RecordingListener.Calls);
            // Registering the listener named Missing.Listener is expected to fail and leave a
            // RegisterListener exception line in the trace log, while Initial still returns a
            // context.
            Assert.Contains(LogRecorder.Lines, line => line.Contains("RegisterListener exception") && line.Contains("Missing.Listener"));

            var unknownCulture = SessionContext.Initial(new BasicUserToken { UserCode = "carol", LangID = 12345 });
            // An unknown culture id is expected to fall back to 2052, just as a language of 0 does
            // above.
            Assert.Equal(2052, unknownCulture.LangID);
        }

        [Fact]
        public void Current_FindsAuthenticatedUsersContext_WithDomainNameInLowerCase()
        {
            WebRequest.Begin(@"CORP\Dave");
            var context = SessionContext.Initial(new BasicUserToken { UserCode = "dave", UserName = "Dave", UserID = "8" });

            // The identity carries a domain and a capital letter, yet Current must find the
            // context cached for the lower-case user code dave.
            Assert.Same(context, SessionContext.Current);
        }

        [Fact]
        public void Current_IsNull_ForAnonymousRequestOrNothingCached()
        {
            WebRequest.Begin("");
            Assert.Null(SessionContext.Current);

            WebRequest.Begin("nobody");
            // A signed-in user for whom Initial never ran has nothing cached, so Current is null
            // here too.
            Assert.Null(SessionContext.Current);
        }

        [Fact]
        public void SessionDataAndPreferences_AreKeptInContext()
        {
            WebRequest.Begin("erin");
            var context = SessionContext.Initial(new BasicUserToken { UserCode = "erin", UserName = "Erin", UserID = "9" });

            context["cart"] = "first";
            context["cart"] = "second";
            Assert.Equal("second", SessionContext.Current["cart"]);
            Assert.Null(context["missing"]);
            context.ClearSession();
            Assert.Null(context["cart"]);

            context.InitSetPreferences(new List<UserPreference> { new UserPreference { Section = "ui", Key = "theme", Value = "dark" } });
            Assert.Equal("dark", SessionContext.Current.UserPreference["ui"]["theme"]);
            Assert.Null(context.UserPreference["ui"]["font"]);
        }

        [Fact]
        public void SignOut_RunsListeners_AndForgetsContext()
        {
            WebRequest.Begin("frank");
            var context = SessionContext.Initial(new BasicUserToken { UserCode = "frank", UserName = "Frank", UserID = "10" });
            RecordingListener.Calls.Clear();

            context.SignOut();

            // Sign-out is expected to run UninitialContext and then ContextUnloaded, each with the
            // priority listener after the other one.
            Assert.Equal(new[]
            {
                "RecordingListener.UninitialContext:frank",
                "PriorityListener.UninitialContext:frank",
                "RecordingListener.ContextUnloaded:frank",
                "PriorityListener.ContextUnloaded:frank"
            }, RecordingListener.Calls);
            Assert.Null(SessionContext.Current);
        }
    }
}
