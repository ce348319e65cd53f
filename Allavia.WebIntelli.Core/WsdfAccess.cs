/*
 * Keeps the site definition XML file in one static XmlDoc and serves site lookups and edits
 * against it. The document is loaded once from the "WebSitesDefineFile" path when the type is
 * first used. Each site is a "site" element at any depth, found by its name attribute, and a
 * lookup acts on the first match. Every write changes the in-memory document and then saves the
 * whole document. Reads do not reload the file, so edits made to the file on disk after loading
 * are not seen.
 */
using System;
using Allavia.Quick;
using System.Xml;

using Allavia.WebIntelli.Common;
using System.Web;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;

namespace Allavia.WebIntelli.Core
{
    /// <summary>
    /// 用于访问站点(.wsdf)定义文件。
    /// </summary>
    public static class WsdfAccess
    {
        #region 构造
        /// <summary>
        /// The file is loaded once per process by the static constructor, and every method reads
        /// and edits that same document, one request at a time (Synchronized).
        /// </summary>
        static string WsdfName = "";
        static XmlDoc WsdfDom = new XmlDoc();
        static WsdfAccess()
        {
            // Runs once, before the first member of the class is used.
            LoadDom();
        }
        //载入
        static void LoadDom()
        {
            WsdfName = Common.Common.GetPath("WebSitesDefineFile");
            // A document that is already loaded is not read again, even if the path has changed.
            if (!WsdfDom.IsReady)
            {
                WsdfDom.Load(WsdfName);
            }
        }
        //保存
        static void SaveDom()
        {
            // Called after each change, so every setter that finds its site persists at once.
            WsdfDom.Save();
        }
        #endregion 

        #region 站点站点
        /// <summary>
        /// 列出站点列表。
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal static string[] ListSites()
        {
            // "//site" matches site elements at any depth, so the array follows document order.
            XmlNodeList nodes = WsdfDom.GetNodes("//site");
            // No sites gives null, not an empty array.
            if (nodes == null || nodes.Count<1)
                return null;

            string[] sites = new string[nodes.Count];
            for (int i = 0; i < nodes.Count; i++)
            {
                string name=XmlDo.GetAttr("name", nodes[i]);
                sites[i] = name;
            }
            return sites;

        }
        #endregion 站点列表

        #region 原 ILReadXML 中用到的函数

        /// <summary>
        /// Site names go straight into the XPath query, so a name holding a quote changes the
        /// query. A missing site gives null.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal static StringDictionary GetSiteAttrs(string siteName)
        {
            XmlNode node = WsdfDom.GetElem("//site[@name='" + siteName + "']");
            if (node == null || node.Attributes == null || node.Attributes.Count < 1)
                return null;

            // StringDictionary stores keys in lowercase, so two attributes whose names differ only
            // in case make Add throw.
            StringDictionary attrs = new StringDictionary();
            foreach (XmlAttribute attr in node.Attributes)
            {
                attrs.Add(attr.Name, attr.Value);
            }
            return attrs;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal static string GetSiteAttr(string siteName, string attrName)
        {
            // A missing site gives "" instead of null.
            XmlElem elem = WsdfDom.GetElem("//site[@name='" + siteName + "']");
            if (elem == null)
                return "";
            return elem[attrName];
        }
        /// <summary>
        /// 设置 siteName 站点的属性 attrName 为 attrValue。
        /// </summary>
        /// <param name="siteName"></param>
        /// <param name="attrName"></param>
        /// <param name="attrValue"></param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void SetSiteAttr(string siteName, string attrName, string attrValue)
        {
            XmlElem elem = WsdfDom.GetElem("//site[@name='" + siteName + "']");
            // A missing site is ignored and nothing is saved.
            if (elem == null)
                return;
            elem.SetAttr(attrName, attrValue);
            SaveDom();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal static void SetSiteAttrs(string siteName, StringDictionary attrs)
        {
            XmlElem elem = WsdfDom.GetElem("//site[@name='" + siteName + "']");
            if (elem == null)
                return;
            // Keys from a StringDictionary come out lowercase, so attributes are written under
            // lowercase names; all of them are set before the single save.
            foreach (string key in attrs.Keys)
            {
                string val = attrs[key];
                elem.SetAttr(key, val);
            }
            SaveDom();
        }
        #endregion 原 ILReadXML 中用到的函数

        #region 原 configManagement 中用到的函数
        /// <summary>
        /// 增加站点结点。在现有Wsdf文件上添加或修改site结点。站点必须不存在。
        /// </summary>
        /// <returns> True 设置成功
        /// False 设置失败</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal static bool CreateSiteNode(string siteName)
        {
            // Any exception is logged and turned into false, so false means either a duplicate
            // name or a failure.
            try
            {
                //检查同名站点是否存在
                XmlElem selem = WsdfDom.GetElem("//site[@name='" + siteName + "']");
                if (selem != null)      //存在同名站点，则返回false
                    return false;

                // The new site is added under the document root and carries only its name
                // attribute.
                XmlElem newElem = WsdfDom.CreateElemInRoot("site");
                newElem.SetAttr("name", siteName);

                SaveDom();
                return true;
            }
            catch (Exception err)
            {
                Todo.DebugOut("AddRunSiteNode:" + err.Message);
                return false;
            }

        }

        /// <summary>
        /// 删除站点结点
        /// </summary>
        /// <param name="siteName">站点名</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal static void DeleteSiteNode(string siteName)
        {
            // The named site is expected to exist; its first match is removed and the document is
            // saved.
            XmlElem selem = WsdfDom.GetElem("//site[@name='" + siteName + "']");
            selem.RemoveSelf();
            SaveDom();
        }
        #endregion 原 configManagement 中用到的函数




    }
}
