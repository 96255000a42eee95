using System;
using System.Collections.Generic;
using VALRELIO.Runtime.Common.Context;

namespace VALRELIO.Services.Identification
{
    public class BasicUserToken : IContextUserToken
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserID { get; set; }

        /// <summary>
        /// 用户编码
        /// </summary>
        public string UserCode { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        public String UserName { get; set; }


        public string DataSourceType { get; set; }


        Dictionary<string, string> _userDetials = new Dictionary<string, string>();


        /// <summary>
        /// 用户 extesion 详情；key建议使用 enum ExtensionKeys 中的枚举项
        /// </summary>
        public Dictionary<string, string> UserDetails
        {
            get
            {
                return _userDetials;
            }
            set
            {
                _userDetials = new Dictionary<string, string>(value);
            }
        }

        /// <summary>
        /// 语言 LID ，使用 NET FrameWork 的 ID
        /// </summary>
        public Int32 LangID { get; set; }

        /// <summary>
        /// 旧用户编码(有的场景需要根据旧编码同步会话，远程、ECU等)根据情况提供 
        /// </summary>
        public string OldUserCode { get; set; }

        /// <summary>
        /// 主令牌ID，如果是此令牌是附属令牌，更改此属性可以替换来源的主令牌；根据情况提供
        /// </summary>
        public string MasterTokenID { get; set; }

        /// <summary>
        /// 令牌ID 
        /// </summary>
        public string TokenID { get; set; }

        /// <summary>
        /// 创建令牌的服务器类型
        /// </summary>
        public string ServerType { get; set; }

        public string Service { get; set; }
    }
}
