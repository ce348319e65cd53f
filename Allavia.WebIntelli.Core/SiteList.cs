using System;
using System.Collections.Generic;

using Allavia.Quick;
using Allavia.WebIntelli.Common;


namespace Allavia.WebIntelli.Core
{
    /// <summary>
    /// 访问站点列表类。
    /// </summary>
    public class SiteList
    {
        #region
        /// <summary>
        /// Static, so every SiteList instance shares the same loaded sites. Names are matched
        /// in any case, as the callers hand them out in more than one spelling.
        /// </summary>
        static Dictionary<string, WebSite> sites = new Dictionary<string, WebSite>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// 返回 name 站点的 WebSite 对象类型值。
        /// 若没有在站点列表中找到相应的对象， 
        /// 则返回null。
        /// </summary>
        /// <param name="name"> 站点名称。</param>
        /// <returns> name 站点的 WebSite 对象类型值。
        /// 若没有在站点列表中找到相应的对象， 
        /// 则返回null。</returns>
        public WebSite this[string name]
        {
            get
            {
                try
                {
                    // A missing key throws KeyNotFoundException, which is logged and turned into
                    // null.
                    return sites[name];
                }
                catch (Exception err)
                {
                    Todo.DebugOut("没有找到 '" + name + "' 站点对象，异常：" + err.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// 返回 对象中的第一个站点。
        /// </summary>
        public WebSite FirstSite
        {
            get
            {
                try
                {
                    // Returns whichever key the dictionary enumerates first; Dictionary does not
                    // promise insertion order.
                    foreach (string key in sites.Keys)
                    {
                        return sites[key];
                    }
                    return null;
                }
                catch (Exception)
                {
                    return null;
                }

            }
        }
        /// <summary>
        /// 返回 对象中的站点数目。
        /// </summary>
        public int Count
        {
            get
            {
                return sites.Count;
            }
        }
        #endregion

        #region 方法
        /// <summary>
        /// 增加一个站点。
        /// </summary>
        /// <param name="name"></param>
        /// <param name="site"></param>
        internal void Add(string name,  WebSite site)
        {
            // Dictionary.Add throws when the name is already present, so a site can be added only
            // once.
            SiteList.sites.Add(name, site);
        }

        /// <summary>
        /// 删除一个站点。
        /// </summary>
        /// <param name="name">站点名称</param>
        /// <returns></returns>
        internal bool Remove(string name)
        {
            if (name == null)
                return false;

            return SiteList.sites.Remove(name);
        }

        /// <summary>
        /// 返回已加载的站点名称字符串数组。
        /// </summary>
        /// <returns></returns>
        internal string[] NameList()
        {
            // Returns null rather than an empty array when no sites are loaded.
            if (SiteList.sites.Keys.Count <= 0)
                return null;

            string[] ss = new string[SiteList.sites.Keys.Count];
            SiteList.sites.Keys.CopyTo(ss,0);

            return ss;
        }
        #endregion 方法
    }
}
