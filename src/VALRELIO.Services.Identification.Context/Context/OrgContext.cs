/*
 * Holds a user's organisation context and the serializable records describing how that user
 * relates to departments, roles and role groups. OrgContextLoader finds a loader class by name at
 * runtime, checks that it implements IOrgContextLoader, creates it and keeps it in a static field
 * shared by every caller. Any failure is logged and yields null. Nothing is kept on failure, so
 * the next access tries again. OrgUserRelInfo builds its OrgInheritance on demand from its own
 * data.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using VALRELIO.Runtime.Common.Logging;

namespace VALRELIO.Services.Identification.Context
{
    /// <summary>
    /// 用户会话网关上下文
    /// </summary>
    public class OrgContext
    {
        /// <summary>
        /// Assembly-qualified "Type, Assembly" form, so Type.GetType can load the class from an
        /// assembly this project does not reference. Both parts must match the deployed type
        /// exactly.
        /// </summary>
        internal const string USER_ORG_CONTEXT_LOADER_CLASS = "VALRELIO.Org.Service.OrgContextInitListener.OrgContextInit, VALRELIO.Org.Service.OrgContextInitListener";
        /// <summary>
        /// Null until a load succeeds. After that, every later get returns this same instance.
        /// </summary>
        static IOrgContextLoader _orgContextLoader = null;

        public long UserID { get; set; }
        public string UserName { get; set; }
        public string DeptId { get; set; }
        public string DeptName { get; set; }
        public string DeptFullName { get; set; }

        public object OrgInfo { get; set; }

        /// <summary>
        /// 上下文最新更新时间（UTC时间）
        /// </summary>
        public DateTime LastUpdateTime { get; set; }

        /// <summary>
        /// Each get with no cached loader repeats the whole lookup and logs again. A missing
        /// assembly therefore produces a warning on every access.
        /// </summary>
        public static IOrgContextLoader OrgContextLoader
        {
            get
            {
                if (_orgContextLoader == null)
                {
                    var logger = VALRELIOLogManager.GetLogger(typeof(OrgContext));
                    try
                    {
                        // This overload returns null, rather than throwing, when the type or its
                        // assembly cannot be found. That case is handled just below.
                        var cls = Type.GetType(USER_ORG_CONTEXT_LOADER_CLASS);
                        if (cls == null)
                        {
                            logger.WriteTraceLog(LogLevel.Warning, (m) => m("用户会话上下文 get OrgContext.OrgContextLoader: Class not loaded。{0}", USER_ORG_CONTEXT_LOADER_CLASS));
                            return null;
                        }
                        // Rejects a class that loads but does not implement the interface. The
                        // `as` cast below would otherwise quietly give null.
                        if (!typeof(IOrgContextLoader).IsAssignableFrom(cls))
                        {
                            logger.WriteTraceLog(LogLevel.Warning, (m) => m("用户会话上下文 get OrgContext.OrgContextLoader: Class loaded, but not IOrgContextLoader, type={0}", cls.AssemblyQualifiedName));
                            return null;
                        }
                        logger.WriteTraceLog(LogLevel.Warning, (m) => m("用户会话上下文 get OrgContext.OrgContextLoader success: USER_ORG_CONTEXT_LOADER_CLASS={0}", USER_ORG_CONTEXT_LOADER_CLASS));
                        // CreateInstance needs a public parameterless constructor. If the
                        // constructor is missing or throws, the catch below logs it and the cache
                        // stays null.
                        _orgContextLoader = Activator.CreateInstance(cls) as IOrgContextLoader;
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged and not rethrown, so callers must treat a null
                        // loader as "no organisation data available".
                        logger.WriteExceptionLog(ex, "用户会话上下文 get OrgContext.OrgContextLoader excetpion");
                    }
                }
                return _orgContextLoader;
            }
        }
    }

    public interface IOrgContextLoader
    {
        bool NeedUpdate(long userID, DateTime lastUpdateUtcTime);
        OrgContext LoadUserOrgContext(string userCode);
        long GetUserIdByUserCode(string userCode);
    }

    [Serializable]
    public class OrgUserRelInfo
    {
        public string UserId { get; set; }
        private OrgInheritance orgInheritance;
        /// <summary>
        /// Built once, on first read, with a reference back to this object. Later reads return the
        /// same instance.
        /// </summary>
        public OrgInheritance OrgContextInheritance
        {
            get
            {
                if (orgInheritance == null)
                {
                    orgInheritance = new OrgInheritance(this);
                }
                return orgInheritance;
            }
        }
        public Dictionary<string, DeptInfo> UserRelDeptIdList { get; set; }
        public List<roleInfo> UserRelRoleIdList { get; set; }
        public Dictionary<string, RoleGroupInfo> UserRelRoleGroupIdList { get; set; }
        public DeptInfo PrimaryDept { get; set; }
        public Dictionary<string, DeptInfo> UserRelFullDept { get; set; }
        public Dictionary<string, RoleGroupInfo> PrimaryRoleGroups { get; set; }
    }

    [Serializable]
    public class DeptInfo
    {
        public string DeptId { get; set; }
        public string DeptCode { get; set; }
        public string DeptFullId { get; set; }
        public string DeptParentId { get; set; }
        public string DeptName { get; set; }
        public string DeptFullName { get; set; }
        public List<DeptInfo> DeptPost { get; set; }
        public List<string> RoleList { get; set; }
    }

    [Serializable]
    public class RoleGroupInfo
    {
        public string RoleGroupID { get; set; }
        public string RoleGroupName { get; set; }
        public string RoleGroupFullID { get; set; }
        public string RoleGroupParentID { get; set; }
    }

    [Serializable]
    public class roleInfo
    {
        public string RoleId { get; set; }
        public string RoleName { get; set; }
        public string RolrGroupId { get; set; }
        public string UserRelId { get; set; }
    }

    /// <summary>
    /// Dept is the default (0) value of this enum.
    /// </summary>
    public enum OrgObjectType
    {
        Dept,
        User,
        Role,
        RoleGroup,
        Post
    }
}
