/*
 * Checks the organisation context that SessionContext.Initial attaches from the org.xml data file
 * in the application directory, that UserOrgContext is reloaded only after the file's write time
 * moves past the last load, and how OrgUserRelInfo.OrgContextInheritance links departments, posts,
 * roles and role groups. The data file's entry for user code alice is expected to hold id 1001 and
 * department D03.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using VALRELIO.Services.Identification.Context;
using Xunit;

namespace VALRELIO.Services.Identification.Tests
{
    public class OrgContextTests
    {
        [Fact]
        public void Initial_TakesNameIdAndDepartmentFromOrgData()
        {
            WebRequest.Begin("alice");
            // The token's name "a" and its empty UserID are expected to give way to the values
            // from the org data, while LangID 1033 is kept as given.
            var context = SessionContext.Initial(new BasicUserToken { UserCode = "alice", UserName = "a", UserID = "", LangID = 1033 });

            Assert.Equal(new[] { "Alice Wang", "1001" }, new[] { context.UserName, context.UserID });
            Assert.Equal(1033, context.LangID);
            Assert.Equal("D03", context.UserOrgContext.DeptId);
            // The full name runs from the top department down to the user's own, joined by
            // slashes: D03 Platform sits under Research, which sits under Head Office.
            Assert.Equal("Head Office/Research/Platform", context.UserOrgContext.DeptFullName);
            Assert.Equal(DateTimeKind.Utc, context.UserOrgContext.LastUpdateTime.Kind);
        }

        [Fact]
        public void UserOrgContext_ReloadsOnlyAfterDataFileChanges()
        {
            // The text and the write time are saved so that the finally block can restore both for
            // the other tests that read this file.
            string dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "org.xml");
            string data = File.ReadAllText(dataFile);
            DateTime written = File.GetLastWriteTime(dataFile);
            WebRequest.Begin("alice");
            var context = SessionContext.Initial(new BasicUserToken { UserCode = "alice" });
            var loaded = context.UserOrgContext;
            try
            {
                Assert.Same(loaded, context.UserOrgContext);

                File.WriteAllText(dataFile, data.Replace("\"Platform\"", "\"Platform Team\""));
                // Pushing the write time a minute ahead makes it surely later than the first load,
                // even with a coarse file clock, so the next read must reload.
                File.SetLastWriteTime(dataFile, DateTime.Now.AddMinutes(1));

                Assert.Equal("Platform Team", context.UserOrgContext.DeptName);
                Assert.Equal("Head Office/Research/Platform Team", SessionContext.Current.UserOrgContext.DeptFullName);
                Assert.Equal(DateTimeKind.Utc, context.UserOrgContext.LastUpdateTime.Kind);
            }
            finally
            {
                File.WriteAllText(dataFile, data);
                File.SetLastWriteTime(dataFile, written);
            }
        }

        [Fact]
        public void OrgContextInheritance_LinksDepartmentsPostsAndRoleGroups()
        {
            // The tree is root, then sales, then east and west under sales, and only east has a
            // post, east-manager.
            var depts = new[]
            {
                new DeptInfo { DeptId = "root" },
                new DeptInfo { DeptId = "sales", DeptParentId = "root" },
                new DeptInfo { DeptId = "east", DeptParentId = "sales", DeptPost = new List<DeptInfo> { new DeptInfo { DeptId = "east-manager" } } },
                new DeptInfo { DeptId = "west", DeptParentId = "sales" }
            }.ToDictionary(d => d.DeptId);
            var info = new OrgUserRelInfo
            {
                UserRelDeptIdList = new Dictionary<string, DeptInfo> { { "east", depts["east"] }, { "west", depts["west"] } },
                UserRelFullDept = depts,
                UserRelRoleIdList = new List<roleInfo>
                {
                    new roleInfo { RoleId = "approver", RolrGroupId = "finance" },
                    new roleInfo { RoleId = "auditor", RolrGroupId = "finance" }
                },
                UserRelRoleGroupIdList = new Dictionary<string, RoleGroupInfo>
                {
                    { "finance", new RoleGroupInfo { RoleGroupID = "finance", RoleGroupParentID = "office" } },
                    { "office", new RoleGroupInfo { RoleGroupID = "office" } }
                }
            };

            var inheritance = info.OrgContextInheritance;

            Assert.Equal(new[] { "sales", "root" }, inheritance.GetDeptInheritanceItem("east").ParentItems.Select(i => i.ObjectId));
            Assert.Equal(new[] { "east", "west" }, inheritance.GetDeptInheritanceItem("sales").ChildItems.Select(i => i.ObjectId));
            var east = (OrgDeptInheritanceItems)inheritance.GetUserInheritanceItems("east");
            Assert.Equal(new[] { "east-manager" }, east.PostItems.Select(i => i.ObjectId));
            // The expected CrossDeptItems, sales then root, are the ancestors that the related
            // departments east and west have in common.
            Assert.Equal(new[] { "sales", "root" }, inheritance.CrossDeptItems.Select(i => i.ObjectId));

            var approver = inheritance.GetRoleInheritanceItem("approver");
            Assert.Same(approver, inheritance.GetRoleInheritanceItems("approver").GetItem("approver"));
            // A role's direct parent is its role group, and the walk upward continues through the
            // group's parents, so approver gives finance and then office.
            Assert.Equal(OrgObjectType.RoleGroup, approver.ParentItem.ObjType);
            Assert.Equal(new[] { "finance", "office" }, approver.ParentItems.Select(i => i.ObjectId));
            Assert.Equal(new[] { "approver", "auditor" }, inheritance.GetRoleGroupInheritanceItem("finance").ChildItems.Select(i => i.ObjectId));
        }
    }
}
