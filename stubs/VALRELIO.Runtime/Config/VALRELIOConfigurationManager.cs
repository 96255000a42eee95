// Stand-in for the VALRELIO platform runtime: only the members this library calls.
using System;
using System.IO;
using System.Xml;

namespace VALRELIO.Runtime.Config
{
    public static class VALRELIOConfigurationManager
    {
        /// <summary>
        /// 应用程序配置文件中该节的 XmlElement，没有该节时返回 null
        /// </summary>
        public static object GetSection(string sectionName)
        {
            string configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            if (String.IsNullOrEmpty(configFile) || !File.Exists(configFile))
            {
                return null;
            }
            var document = new XmlDocument();
            document.Load(configFile);
            return document.DocumentElement[sectionName];
        }
    }
}
