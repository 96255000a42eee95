/*
 * Builds in-memory trees of the departments, posts, role groups and roles that one user is related
 * to, with links up to parents and down to children. The constructor runs the whole build. Each
 * related department gets a holder whose chain is resolved recursively up through its parent
 * departments, and then each role gets a holder whose role group chain is resolved the same way.
 * Nodes are cached by ID in shared dictionaries, so an ancestor reached from several chains is one
 * object that lists every holder using it, and each reuse is logged in the cross lists. The public
 * members expose array copies and dictionary lookups over these caches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALRELIO.Services.Identification.Context
{
    public class OrgInheritance
    {
        /// <summary>
        /// Holds the department, post, role and role group relations, which are read by the build
        /// methods called from the constructor.
        /// </summary>
        OrgUserRelInfo _userinfo;

        /// <summary>
        /// One node per department ID across all chains. Post nodes are also stored here under
        /// their DeptId, so GetDeptItem reuses a post node when that ID comes up.
        /// </summary>
        internal Dictionary<string, OrgInheritanceItem> deptItems = new Dictionary<string, OrgInheritanceItem>();
        internal Dictionary<string, OrgInheritanceItem> roleItems = new Dictionary<string, OrgInheritanceItem>();
        internal Dictionary<string, OrgInheritanceItem> rgItems = new Dictionary<string, OrgInheritanceItem>();
        /// <summary>
        /// Gets an entry each time GetDeptItem reuses a cached node, so the same node can appear
        /// more than once.
        /// </summary>
        internal List<OrgInheritanceItem> crossDeptItems = new List<OrgInheritanceItem>();
        internal List<OrgInheritanceItem> crossRoleGroupItems = new List<OrgInheritanceItem>();

        internal Dictionary<string, OrgPostInheritanceItem> postItems=new Dictionary<string,OrgPostInheritanceItem>();


        /// <summary>
        /// Each read returns a new array, so callers cannot change the internal lists through it;
        /// the other array properties work the same way.
        /// </summary>
        public OrgInheritanceItem[] CrossDeptItems => crossDeptItems.ToArray();
        public OrgInheritanceItem[] CrossRoleGroupItems => crossRoleGroupItems.ToArray();

        /// <summary>
        /// Keyed by department ID, taken from the keys of UserRelDeptIdList; roleInheritancedict is
        /// keyed by role ID.
        /// </summary>
        internal Dictionary<string, OrgInheritanceItems> userInheritancedict;
        internal Dictionary<string, OrgInheritanceItems> roleInheritancedict;

        public OrgInheritanceItems[] UserInheritanceItems => userInheritancedict.Values.ToArray();
        public OrgInheritanceItems[] RoleInheritanceItems => roleInheritancedict.Values.ToArray();



        public OrgInheritanceItem[] DeptItems => deptItems.Values.ToArray();
        public OrgInheritanceItem[] RoleItems => roleItems.Values.ToArray();
        public OrgInheritanceItem[] RoleGroupItems => rgItems.Values.ToArray();

        /// <summary>
        /// Uses the indexer, so an unknown key throws KeyNotFoundException instead of returning
        /// null; the other Get methods here behave the same.
        /// </summary>
        public OrgInheritanceItems GetUserInheritanceItems(string userRelId)
        {
            return userInheritancedict[userRelId];
        }

        public OrgInheritanceItems GetRoleInheritanceItems(string roleId)
        {
            return roleInheritancedict[roleId];
        }

        public OrgInheritanceItem GetDeptInheritanceItem(string deptId)
        {
            return deptItems[deptId];
        }

        public OrgInheritanceItem GetRoleInheritanceItem(string roleId)
        {
            return roleItems[roleId];
        }

        public OrgInheritanceItem GetRoleGroupInheritanceItem(string roleGroupId)
        {
            return rgItems[roleGroupId];
        }




        /// <summary>
        /// The two holder dictionaries must exist before initUserInheritancedict runs, because the
        /// build writes into them.
        /// </summary>
        public OrgInheritance(OrgUserRelInfo userinfo)
        {
            _userinfo = userinfo;
            userInheritancedict = new Dictionary<string, OrgInheritanceItems>();
            roleInheritancedict = new Dictionary<string, OrgInheritanceItems>();
            initUserInheritancedict();
        }

        /// <summary>
        /// Same lookup as GetUserInheritanceItems.
        /// </summary>
        public OrgInheritanceItems GetUserInheritance(string userRelId)
        {
            return userInheritancedict[userRelId];
        }


        private void initUserInheritancedict()
        {
            Dictionary<string, string> deptbelong = new Dictionary<string, string>();
            foreach (var deptId in _userinfo.UserRelDeptIdList.Keys)
            {
                OrgDeptInheritanceItems deptinheritanceitems = new OrgDeptInheritanceItems(this);
                deptinheritanceitems.ObjectId = deptId;
                deptinheritanceitems.ObjType = OrgObjectType.Dept;
                deptinheritanceitems.items = new Dictionary<string, OrgInheritanceItem>();

                // Post nodes are created before the department chain, so GetDeptItem finds any
                // post whose DeptId matches a department in the chain. Dictionary.Add throws
                // ArgumentException when a post ID is already in one of the three dictionaries,
                // for example when the same post is listed under two of the user's departments.
                if (_userinfo.UserRelFullDept[deptId].DeptPost != null&& _userinfo.UserRelFullDept[deptId].DeptPost.Count>0)
                {
                    foreach(var post in _userinfo.UserRelFullDept[deptId].DeptPost)
                    {
                        var postitem = new OrgPostInheritanceItem(deptinheritanceitems);
                        postitem.ObjectId = post.DeptId;
                        postitem.ObjType = OrgObjectType.Post;
                        deptinheritanceitems.postItems.Add(post.DeptId,postitem);
                        postItems.Add(post.DeptId,postitem);
                        deptItems.Add(post.DeptId,postitem);
                    }
                }

                // items.items holds only the department itself, while GetDeptItem fills allItems
                // with the department and all its ancestors.
                deptinheritanceitems.items.Add(deptId, GetDeptItem(deptId, deptinheritanceitems));
                userInheritancedict.Add(deptId, deptinheritanceitems);
            }
            // Roles are processed after all departments and do not link to them.
            GetRoleItems();

        }

        /// <summary>
        /// Example: departments A and B both have parent P. Resolving A creates A and P, links P as
        /// A's parent and adds both to A's allItems. Resolving B creates B, finds P cached, adds
        /// B's holder to P, records P in crossDeptItems and links B under P, so P.ChildItems is
        /// then A and B.
        /// </summary>
        private OrgInheritanceItem GetDeptItem(string deptid, OrgInheritanceItems items)
        {
            //跨越部门情况
            OrgInheritanceItem item = null;
            if (deptItems.ContainsKey(deptid))
            {
                item = deptItems[deptid];
                if (!item.Items.Contains(items))
                {
                    item.AddItems(items);
                }
                crossDeptItems.Add(item);
            }
            else
            {
                item = new OrgInheritanceItem(items);
                item.ObjectId = deptid;
                item.ObjType = OrgObjectType.Dept;
            }
            // The recursion stops at a department with no parent ID or with no entry in
            // UserRelFullDept.
            if (_userinfo.UserRelFullDept.ContainsKey(deptid))
            {
                if (!string.IsNullOrEmpty(_userinfo.UserRelFullDept[deptid].DeptParentId))
                {
                    var parent = GetDeptItem(_userinfo.UserRelFullDept[deptid].DeptParentId, items);
                    item.ParentItem = parent;
                    if (!item.ParentItem.ChildItems.Contains(item))
                        item.ParentItem.childItems.Add(item);
                }
            }
            if (!deptItems.ContainsKey(deptid))
                deptItems.Add(deptid, item);
            // The recursive call runs first, so ancestors go into allItems before their
            // descendants. Reaching the same ID twice for one holder makes Add throw.
            items.allItems.Add(deptid, item);
            return item;
        }

        /// <summary>
        /// A role already in roleItems is skipped, so a duplicate role ID keeps the holder from its
        /// first entry. A role whose group is not in UserRelRoleGroupIdList is still registered,
        /// but its holder's items stays empty.
        /// </summary>
        private void GetRoleItems()
        {

            foreach (var roleInfoItem in _userinfo.UserRelRoleIdList)
            {
                var items = new OrgInheritanceItems(this);
                items.ObjectId = roleInfoItem.RoleId;
                items.ObjType = OrgObjectType.Role;

                items.items = new Dictionary<string, OrgInheritanceItem>();
                OrgInheritanceItem item = null;
                if (!roleItems.ContainsKey(roleInfoItem.RoleId))
                {
                    item = new OrgInheritanceItem(items);
                    item.ObjectId = roleInfoItem.RoleId;
                    item.ObjType = OrgObjectType.Role;
                    if (_userinfo.UserRelRoleGroupIdList.ContainsKey(roleInfoItem.RolrGroupId))
                    {
                        var rg = GetRoleGroupItems(roleInfoItem.RolrGroupId, items);
                        item.ParentItem = rg;
                        item.ParentItem.childItems.Add(item);
                        // Unlike a department, the role node goes only into items; allItems holds
                        // just its role group chain.
                        items.items.Add(roleInfoItem.RoleId, item);
                    }
                    roleItems.Add(roleInfoItem.RoleId, item);
                    roleInheritancedict.Add(roleInfoItem.RoleId, items);
                }
            }

        }

        /// <summary>
        /// Mirrors GetDeptItem for role groups. A cached group is shared, each holder is added to
        /// it once, each reuse is logged in crossRoleGroupItems, and parents are resolved
        /// recursively before the group is added to allItems.
        /// </summary>
        private OrgInheritanceItem GetRoleGroupItems(string rolegroupid, OrgInheritanceItems items)
        {
            //跨越角色组情况
            OrgInheritanceItem item = null;

            if (rgItems.ContainsKey(rolegroupid))
            {
                item = rgItems[rolegroupid];

                if (!item.Items.Contains(items))
                {
                    item.items.Add(items);
                }
                crossRoleGroupItems.Add(item);
            }
            else
            {
                item = new OrgInheritanceItem(items);
            }
            // Set on every visit, including for cached nodes, with the same values.
            item.ObjectId = rolegroupid;
            item.ObjType = OrgObjectType.RoleGroup;
            if (_userinfo.UserRelRoleGroupIdList.ContainsKey(rolegroupid))
            {
                if (!string.IsNullOrEmpty(_userinfo.UserRelRoleGroupIdList[rolegroupid].RoleGroupParentID))
                {
                    var parent = GetRoleGroupItems(_userinfo.UserRelRoleGroupIdList[rolegroupid].RoleGroupParentID, items);
                    item.ParentItem = parent;
                    if (!item.ParentItem.ChildItems.Contains(item))
                        item.ParentItem.childItems.Add(item);
                }
            }
            if (!rgItems.ContainsKey(rolegroupid))
                rgItems.Add(rolegroupid, item);
            items.allItems.Add(rolegroupid, item);

            return item;
        }


    }

    /// <summary>
    /// A node in a department or role tree. When several chains share it, it belongs to several
    /// holders.
    /// </summary>
    public class OrgInheritanceItem
    {
        internal OrgInheritanceItem(OrgInheritanceItems items)
        {
            // The holder that created the node is always first in items.
            this.items = new List<OrgInheritanceItems>();
            this.items.Add(items);
            childItems = new List<OrgInheritanceItem>();
        }

        public OrgObjectType ObjType { get; internal set; }

        public string ObjectId { get; internal set; }

        public OrgInheritanceItem ParentItem { get; internal set; }

        /// <summary>
        /// Nearest parent first: for A under P under R it returns P, then R.
        /// </summary>
        public OrgInheritanceItem[] ParentItems => parentItems.ToArray();

        public OrgInheritanceItem[] ChildItems => childItems.ToArray();
        public OrgInheritanceItems[] Items => items.ToArray();

        /// <summary>
        /// Rebuilt on each read by walking ParentItem up to the root, so it reflects later parent
        /// changes.
        /// </summary>
        internal List<OrgInheritanceItem> parentItems
        {
            get
            {
                List<OrgInheritanceItem> pitems = new List<OrgInheritanceItem>();
                OrgInheritanceItem p = this;
                while (p.ParentItem != null)
                {
                    pitems.Add(p.ParentItem);
                    p = p.ParentItem;
                }
                return pitems;
            }
        }



        internal void AddItems(OrgInheritanceItems items)
        {
            this.items.Add(items);
        }

        internal List<OrgInheritanceItem> childItems { get; private set; }

        internal List<OrgInheritanceItems> items { get; private set; }
    }

    public class OrgPostInheritanceItem : OrgInheritanceItem
    {
        public OrgPostInheritanceItem(OrgDeptInheritanceItems items) : base(items)
        {
        }
    }

    /// <summary>
    /// Holder for one starting department or role. items has the object's direct node, and allItems
    /// has every node in its resolved chain, keyed by ID.
    /// </summary>
    public class OrgInheritanceItems
    {
        internal OrgInheritanceItems(OrgInheritance inheritance)
        {
            this.inheritance = inheritance;
            allItems = new Dictionary<string, OrgInheritanceItem>();
            items = new Dictionary<string, OrgInheritanceItem>();
        }
        public string ObjectId { get; internal set; }
        public OrgObjectType ObjType { get; internal set; }
        /// <summary>
        /// Points back to the OrgInheritance that built this holder.
        /// </summary>
        public OrgInheritance inheritance { get; private set; }

        internal Dictionary<string, OrgInheritanceItem> allItems { get; set; }
        internal Dictionary<string, OrgInheritanceItem> items { get; set; }

        public OrgInheritanceItem[] AllItems => allItems.Values.ToArray();

        public OrgInheritanceItem[] Items => items.Values.ToArray();

        /// <summary>
        /// Both lookups use the indexer, so an ID that is missing throws KeyNotFoundException.
        /// </summary>
        public OrgInheritanceItem GetItemFromAll(string objectid)
        {
            return allItems[objectid];
        }

        public OrgInheritanceItem GetItem(string objectid)
        {
            return items[objectid];
        }

        internal OrgInheritanceItems associationItems { get; set; }
        public OrgInheritanceItems AssiciationItems
        {
            get
            {
                return associationItems;
            }
        }

    }

    /// <summary>
    /// Department holder that also keeps the post nodes created for that department, keyed by post
    /// ID.
    /// </summary>
    public class OrgDeptInheritanceItems : OrgInheritanceItems
    {
        internal OrgDeptInheritanceItems(OrgInheritance inheritance):base(inheritance)
        {
            
            postItems = new Dictionary<string, OrgPostInheritanceItem>();
        }

        internal Dictionary<string, OrgPostInheritanceItem> postItems { get; set; }

        public OrgPostInheritanceItem GetPostItem(string postid)
        {
            return postItems[postid];
        }
        public OrgPostInheritanceItem[] PostItems => postItems.Values.ToArray();
    }
}
