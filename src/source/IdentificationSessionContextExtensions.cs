/*
 * Typed accessors over a session context that read and write values under two-segment paths.
 * OrgContext is always the first segment, so user code, department and organisation info share one
 * branch. String getters cast the stored object, while OrgInfo stays untyped.
 */
namespace VALRELIO.Services.Identification.Context
{
    using VALRELIO.Runtime.Common.Context;

    /// <summary>
    /// 用户会话和资料库会话扩展
    /// </summary>
    public static class SessionContextExtensions
    {
        /// <summary>
        /// These keys are path segments rather than whole keys. ORG_CONTEXT equals the literal that
        /// the runtime adapter sets to null when a user has no organisation context.
        /// </summary>
        internal const string ORG_CONTEXT = "OrgContext";
        internal const string USER_NAME = "UserName";
        internal const string USER_CODE = "UserCode";
        internal const string DEPT_ID = "DeptID";
        internal const string DEPT_NAME = "DeptName";
        internal const string DEPT_FULL_NAME = "DeptFullName";
        internal const string ORG_INFO = "OrgInfo";

        /// <summary>
        /// 从会话中获用户编码信息。
        /// </summary>
        /// <returns>组织机构UserCode。</returns>
        public static string GetUserCode(this SessionContext sess)
        {
            // A stored null comes back as null. A non-string value at this path makes the cast
            // throw InvalidCastException.
            return (string)sess.GetValue(new string[] { ORG_CONTEXT, USER_CODE });
        }
        /// <summary>
        /// 将用户编码保存到会话中。
        /// </summary>
        /// <param name="value">组织机构UserCode。</param>
        /// <param name="sess">会话上下文。</param>
        public static void SetUserCode(this SessionContext sess, string value)
        {
            // GetUserCode reads the same two-segment path back, so the two must keep the same key
            // order.
            sess.SetValue(new string[] { ORG_CONTEXT, USER_CODE }, value);
        }
        /// <summary>
        /// 从会话中获取部门ID。
        /// </summary>
        /// <returns>部门ID。</returns>
        public static string GetDeptId(this SessionContext sess)
        {
            return (string)sess.GetValue(new string[] { ORG_CONTEXT, DEPT_ID });
        }
        /// <summary>
        /// 将部门ID保存到会话中。
        /// </summary>
        /// <param name="value">部门ID。</param>
        /// <param name="sess">会话上下文。</param>
        public static void SetDeptId(this SessionContext sess, string value)
        {
            // The runtime adapter calls a SetDeptId on its internal context, with the other
            // department setters and SetOrgInfo, only when the cached organisation hash has
            // changed.
            sess.SetValue(new string[] { ORG_CONTEXT, DEPT_ID }, value);
        }
        /// <summary>
        /// 从会话中获取部门名称。
        /// </summary>
        /// <returns>部门名称。</returns>
        public static string GetDeptName(this SessionContext sess)
        {
            return (string)sess.GetValue(new string[] { ORG_CONTEXT, DEPT_NAME });
        }
        /// <summary>
        /// 将部门名称保存到会话中。
        /// </summary>
        /// <param name="value">部门名称。</param>
        /// <param name="sess">会话上下文。</param>
        public static void SetDeptName(this SessionContext sess, string value)
        {
            sess.SetValue(new string[] { ORG_CONTEXT, DEPT_NAME }, value);
        }
        /// <summary>
        /// 从会话中获取部门全称。
        /// </summary>
        /// <returns>部门全称。</returns>
        public static string GetDeptFullName(this SessionContext sess)
        {
            // As with the other string getters, a value that is not a string makes this cast
            // throw.
            return (string)sess.GetValue(new string[] { ORG_CONTEXT, DEPT_FULL_NAME });
        }
        /// <summary>
        /// 将部门全称保存到会话中。
        /// </summary>
        /// <param name="value">部门全称。</param>
        /// <param name="sess">会话上下文。</param>
        public static void SetDeptFullName(this SessionContext sess, string value)
        {
            sess.SetValue(new string[] { ORG_CONTEXT, DEPT_FULL_NAME }, value);
        }

        /// <summary>
        /// 将组织机构信息保存到会话中。
        /// </summary>
        /// <param name="orgInfo">组织机构Info。</param>
        /// <param name="sess">会话上下文。</param>
        public static void SetOrgInfo(this SessionContext sess, object orgInfo)
        {
            // Any object, including null, is stored as given with no conversion, and GetOrgInfo
            // returns it unchanged.
            sess.SetValue(new string[] { ORG_CONTEXT, ORG_INFO }, orgInfo);
        }

        /// <summary>
        /// 从会话中获取组织机构信息。
        /// </summary>
        /// <returns>组织机构Info。</returns>
        public static object GetOrgInfo(this SessionContext sess)
        {
            // There is no cast here, so callers must cast the result to the type that was passed
            // to SetOrgInfo.
            return sess.GetValue(new string[] { ORG_CONTEXT, ORG_INFO });
        }

    }
}
