/*
 * Tests the link between the identification SessionContext and the runtime SessionContext. It
 * covers the extension methods that keep organisation values on a runtime context. It also covers
 * the adapter held by DataContextManager, which builds a runtime context for the current user or
 * for a given user id and code.
 */
using VALRELIO.Runtime.Common.Context;
using VALRELIO.Services.Identification.Context;
using Xunit;

using RuntimeSessionContext = VALRELIO.Runtime.Common.Context.SessionContext;

namespace VALRELIO.Services.Identification.Tests
{
    public class RuntimeSessionContextAdapterTests
    {
        [Fact]
        public void Extensions_SetAndGetOrgValues()
        {
            var runtime = new RuntimeSessionContext("1", 2052, "key");
            var orgInfo = new OrgUserRelInfo();

            runtime.SetUserCode("alice");
            runtime.SetDeptId("D03");
            runtime.SetDeptName("Platform");
            runtime.SetDeptFullName("Head Office/Platform");
            runtime.SetOrgInfo(orgInfo);

            Assert.Equal(new[] { "alice", "D03", "Platform", "Head Office/Platform" },
                new[] { runtime.GetUserCode(), runtime.GetDeptId(), runtime.GetDeptName(), runtime.GetDeptFullName() });
            // The org info is expected back as the same object, not as a copy.
            Assert.Same(orgInfo, runtime.GetOrgInfo());
        }

        [Fact]
        public void GetSessionContext_GivesCurrentUsersRuntimeContextWithDepartment()
        {
            WebRequest.Begin("alice");
            var context = SessionContext.Initial(new BasicUserToken { UserCode = "alice" });
            var adapter = DataContextManager.SessionAdapter;

            var runtime = adapter.GetSessionContext();

            Assert.Equal(new[] { "D03", "Platform", "Head Office/Research/Platform" },
                new[] { runtime.GetDeptId(), runtime.GetDeptName(), runtime.GetDeptFullName() });
            Assert.Equal("1001", ((OrgUserRelInfo)runtime.GetOrgInfo()).UserId);
            // The adapter's session key is expected to be the cache key of the current user's
            // context.
            Assert.Equal(context.ContextKey, adapter.GetSessionKey());

            WebRequest.Begin("");
            // With no authenticated user there is no current context, so the adapter is expected
            // to give null.
            Assert.Null(adapter.GetSessionContext());
        }

        [Fact]
        public void GetSessionContext_ForUserWithoutOrgData_HasNoDepartment()
        {
            WebRequest.Begin("grace");
            SessionContext.Initial(new BasicUserToken { UserCode = "grace", UserID = "11" });

            var runtime = DataContextManager.SessionAdapter.GetSessionContext();

            Assert.Equal("grace", runtime.UserCode);
            // The user code grace is expected to have no entry in the org data, so the runtime
            // context keeps the user code but gets no department.
            Assert.Null(runtime.GetDeptName());
        }

        [Fact]
        public void GetSessionContext_ForAnotherUser_RunsListenersAndGivesTheirDepartment()
        {
            WebRequest.Begin("alice");
            SessionContext.Initial(new BasicUserToken { UserCode = "alice" });
            // Clearing here leaves only the calls made for bob.
            RecordingListener.Calls.Clear();

            var runtime = DataContextManager.SessionAdapter.GetSessionContext(1002, "bob");

            Assert.Equal(new[] { "bob", "1002", "Head Office" }, new[] { runtime.UserCode, runtime.UserID, runtime.GetDeptName() });
            // Listeners run for bob only while his context is built, with the priority listener
            // first in and last out.
            Assert.Equal(new[]
            {
                "PriorityListener.InitialContext:bob",
                "RecordingListener.InitialContext:bob",
                "RecordingListener.UninitialContext:bob",
                "PriorityListener.UninitialContext:bob"
            }, RecordingListener.Calls);
        }
    }
}
