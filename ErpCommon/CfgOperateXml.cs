/*
 * Reads name and url pairs from ModularCfg.xml in the program folder into a dictionary keyed by
 * name; if the file is missing it logs an error line and returns an empty dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace ErpCommon
{
    public class CfgInfo
    {
        public string CfgUrl { get; set; }
    }

    /// <summary>
    /// 读取程序目录下的ModularCfg.xml：&lt;Cfg name="erpurlmain" url="http://..." /&gt;
    /// </summary>
    public static class CfgOperateXml
    {
        public static Dictionary<string, CfgInfo> ReadXML()
        {
            Dictionary<string, CfgInfo> cfgs = new Dictionary<string, CfgInfo>();
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModularCfg.xml");
            if (!File.Exists(file))
            {
                LogWrite.WriteErrorLine("配置文件不存在：" + file);
                return cfgs;
            }
            XmlDocument doc = new XmlDocument();
            // Malformed XML throws from here to the caller.
            doc.Load(file);
            foreach (XmlElement cfg in doc.GetElementsByTagName("Cfg"))
            {
                // Because this assigns through the indexer, a later element with the same name
                // replaces an earlier one.
                cfgs[cfg.GetAttribute("name")] = new CfgInfo { CfgUrl = cfg.GetAttribute("url") };
            }
            return cfgs;
        }
    }
}
