// Stand-in for the platform's org service (VALRELIO.Org.Service): loads users and departments from an XML data file.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Xml;

using VALRELIO.Services.Identification.Context;

namespace VALRELIO.Org.Service.OrgContextInitListener
{
    /// <summary>
    /// 从组织机构数据文件加载用户的组织机构上下文
    /// 数据文件路径取自 appSettings，默认为应用程序目录下的 org.xml
    /// </summary>
    public class OrgContextInit : IOrgContextLoader
    {
        private const String CONFIG_KEY_DATA_FILE = "VALRELIO.Org.Service.OrgContextInitListener.DataFile";

        private static string DataFile
        {
            get
            {
                string file = ConfigurationManager.AppSettings[CONFIG_KEY_DATA_FILE] ?? "org.xml";
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
            }
        }

        public bool NeedUpdate(long userID, DateTime lastUpdateUtcTime)
        {
            return File.GetLastWriteTimeUtc(DataFile) > lastUpdateUtcTime;
        }

        public long GetUserIdByUserCode(string userCode)
        {
            XmlElement user = FindUser(Load(), userCode);
            return user == null ? 0 : Int64.Parse(user.GetAttribute("id"));
        }

        public OrgContext LoadUserOrgContext(string userCode)
        {
            XmlDocument document = Load();
            XmlElement user = FindUser(document, userCode);
            if (user == null)
            {
                return null;
            }

            var depts = new Dictionary<string, DeptInfo>();
            foreach (XmlElement dept in document.DocumentElement.SelectNodes("dept"))
            {
                string parentId = dept.GetAttribute("parent");
                depts[dept.GetAttribute("id")] = new DeptInfo
                {
                    DeptId = dept.GetAttribute("id"),
                    DeptName = dept.GetAttribute("name"),
                    DeptParentId = parentId == "" ? null : parentId
                };
            }

            DeptInfo primaryDept = depts[user.GetAttribute("dept")];
            var fullDept = new Dictionary<string, DeptInfo>();
            var names = new List<string>();
            for (DeptInfo dept = primaryDept; dept != null; dept = Parent(dept, depts))
            {
                fullDept[dept.DeptId] = dept;
                names.Insert(0, dept.DeptName);
            }
            primaryDept.DeptFullName = String.Join("/", names);

            var relInfo = new OrgUserRelInfo
            {
                UserId = user.GetAttribute("id"),
                PrimaryDept = primaryDept,
                UserRelDeptIdList = new Dictionary<string, DeptInfo> { { primaryDept.DeptId, primaryDept } },
                UserRelFullDept = fullDept,
                UserRelRoleIdList = new List<roleInfo>(),
                UserRelRoleGroupIdList = new Dictionary<string, RoleGroupInfo>(),
                PrimaryRoleGroups = new Dictionary<string, RoleGroupInfo>()
            };
            return new OrgContext
            {
                UserID = Int64.Parse(relInfo.UserId),
                UserName = user.GetAttribute("name"),
                DeptId = primaryDept.DeptId,
                DeptName = primaryDept.DeptName,
                DeptFullName = primaryDept.DeptFullName,
                OrgInfo = relInfo
            };
        }

        private static XmlDocument Load()
        {
            var document = new XmlDocument();
            document.Load(DataFile);
            return document;
        }

        private static XmlElement FindUser(XmlDocument document, string userCode)
        {
            foreach (XmlElement user in document.DocumentElement.SelectNodes("user"))
            {
                if (user.GetAttribute("code") == userCode)
                {
                    return user;
                }
            }
            return null;
        }

        private static DeptInfo Parent(DeptInfo dept, Dictionary<string, DeptInfo> depts)
        {
            DeptInfo parent = null;
            if (dept.DeptParentId != null)
            {
                depts.TryGetValue(dept.DeptParentId, out parent);
            }
            return parent;
        }
    }
}
