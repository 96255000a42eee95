// Stand-in for the VALRELIO platform runtime: only the members this library calls.
using System.Collections.Generic;

namespace VALRELIO.Runtime.Common.Context
{
    /// <summary>
    /// 运行时会话上下文：按名称或路径保存值，路径的每一段都嵌套在前一段的值中
    /// </summary>
    public class SessionContext
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public SessionContext(string userID, int langID, string key)
        {
            SetValue("UserID", userID);
            SetValue("LangID", langID);
        }

        public string UserID
        {
            get { return (string)GetValue("UserID"); }
        }

        public int LangID
        {
            get { return (int)GetValue("LangID"); }
            set { SetValue("LangID", value); }
        }

        public string UserCode
        {
            get { return (string)GetValue("UserCode"); }
            set { SetValue("UserCode", value); }
        }

        public string UserName
        {
            get { return (string)GetValue("UserName"); }
            set { SetValue("UserName", value); }
        }

        public object GetValue(string name)
        {
            return GetValue(new string[] { name });
        }

        public void SetValue(string name, object value)
        {
            SetValue(new string[] { name }, value);
        }

        /// <summary>
        /// 按路径读取值，路径不存在时返回 null
        /// </summary>
        public object GetValue(string[] path)
        {
            object value = _values;
            foreach (string name in path)
            {
                var values = value as Dictionary<string, object>;
                if (values == null || !values.TryGetValue(name, out value))
                {
                    return null;
                }
            }
            return value;
        }

        /// <summary>
        /// 按路径保存值，缺少的中间节点自动创建
        /// </summary>
        public void SetValue(string[] path, object value)
        {
            var values = _values;
            for (int i = 0; i < path.Length - 1; i++)
            {
                object inner;
                if (!values.TryGetValue(path[i], out inner) || !(inner is Dictionary<string, object>))
                {
                    inner = new Dictionary<string, object>();
                    values[path[i]] = inner;
                }
                values = (Dictionary<string, object>)inner;
            }
            values[path[path.Length - 1]] = value;
        }
    }
}
