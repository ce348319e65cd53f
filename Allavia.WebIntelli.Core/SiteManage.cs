using System;
using System.Collections.Generic;
using System.Text.RegularExpressions ;
using Allavia.Quick ;

namespace Allavia.WebIntelli.Core
{
    /// <summary>
    /// 本类可以直接调用（无需创建对象）
    /// </summary>
    public static class SiteManage
    {
        /// <summary>
        /// Registry of all sites, keyed by site name in any case. Every public method below
        /// lowercases its name argument before the lookup.
        /// </summary>
        private static SiteList sites;
        /// <summary>
        /// Set once LoadList has finished. After that, LoadList only returns the names already
        /// registered.
        /// </summary>
        private static bool isReady = false;
                
        /// <summary>
        /// Matches a run of at least eight leading digits. Used by _ValidateTryout.
        /// </summary>
        private static Regex _rgxNum = new Regex("^(\\d{8,})") ;

        /// <summary>
        /// Runs on first use of the class, so a current request must exist. Sites are loaded with
        /// the authority (host and port) of that request's URL.
        /// </summary>
        static SiteManage()
        {
            if (sites == null)
                sites = new SiteList();
            
            LoadList(NowRequest.@_.Url.Authority);
        }
              
        public static WebSite CreateBaseSite(string newName, string newTitle , string siteDomaim)
        {
            if (!ValidateCopyRight())
            {
                throw new InnerAppExp("", "软件未注册或超过试用期!", - 999);
            }
            Todo.DebugOut("CreateBaseSite start");

            WebSite site = new WebSite(siteDomaim);
            site.CreateBaseSite(newName, newTitle);
            Todo.DebugOut("CreateBaseSite over");
            sites.Add(site.Name.ToLower(), site);
            Todo.DebugOut("CreateBaseSite end");

            return site;
        }

        public static WebSite CreateSiteByUpload(string newName, string newTitle, string uploadPath , string siteDomaim)
        {
            if (!ValidateCopyRight())
            {
                throw new InnerAppExp("", "软件未注册或超过试用期!", -999);
            }
            Todo.DebugOut("CreateSiteByUpload start");
            WebSite site = new WebSite(siteDomaim);
            site.CreateSiteByUpload(newName, newTitle, uploadPath);

            sites.Add(site.Name.ToLower(), site);
            Todo.DebugOut("CreateSiteByUpload end");

            return site;
        }

        public static WebSite CreateSiteByTemplate(string newName, string newTitle, string tempName, string siteDomaim)
        {
            if (!ValidateCopyRight())
            {
                throw new InnerAppExp("", "软件未注册或超过试用期!", -999);
            }
            Todo.DebugOut("CreateSiteByTemplate start");
            WebSite site = new WebSite(siteDomaim);
            site.CreateSiteByTemplate(newName, newTitle, tempName);

            sites.Add(site.Name.ToLower(), site);
            Todo.DebugOut("CreateSiteByTemplate end");

            return site;
        }

        public static WebSite CloneSite(string siteName, string nweName, string newTitle, string siteDomaim)
        {
            Todo.DebugOut("CloneSite start");
            siteName = siteName.ToLower();
            // The source must already be registered. The clone carries the new name and domain.
            WebSite site = sites[siteName].Clone(nweName, newTitle, siteDomaim);
            sites.Add(site.Name.ToLower(), site);
            Todo.DebugOut("CloneSite end");
            return site;
        }

        public static void RenameSite(string siteName, string newTitle)
        {
            siteName = siteName.ToLower();
            // An unknown name is ignored here. The other operations dereference the lookup
            // directly.
            if (sites[siteName] != null)
                sites[siteName].Title = newTitle;
        }

        public static void DeleteSite(string siteName)
        {
            siteName = siteName.ToLower();
            // Resources are cleared before the entry is removed, so if ClearSelf throws, the site
            // stays registered.
            sites[siteName].ClearSelf();
            sites.Remove(siteName);
        }

        public static string PublishSite(string siteName)
        {
            siteName = siteName.ToLower();
            // PublishFile is read after Publish, so it refers to the file just produced.
            sites[siteName].Publish();

            return sites[siteName].PublishFile;
        }

        public static void PauseSite(string siteName)
        {
            siteName = siteName.ToLower();
            sites[siteName].Pause();
        }

        public static void RunSite(string siteName)
        {
            siteName = siteName.ToLower();
            sites[siteName].Run();
        }

        public static void BackupSite(string siteName)
        {
            siteName = siteName.ToLower();
            sites[siteName].Backup();
        }

        public static void RestoreSite(string siteName, string siteDomaim)
        {
            siteName = siteName.ToLower();
            sites[siteName].Restore();
            // The domain is assigned only after Restore returns without throwing.
            sites[siteName].IISDomain = siteDomaim;
        }

        public static SiteList Sites
        {
            get
            {
                return sites;
            }
        }

        /// <summary> 加载所有站点信息，对每个站点的信息只加载站点基本信息
        /// </summary>
        public static string[] LoadList(string siteDomaim)
        {
            // Once loaded, the registry's names are returned and siteDomaim is not used.
            if (isReady)
            {
                return sites.NameList();
            }
            // Returns null rather than an empty array when the gate fails or storage lists
            // nothing.
            if (!ValidateCopyRight() ) 
            {
                return null ;
            }

            string[] tempNames = WsdfAccess.ListSites();
            if (tempNames == null)
                return null;

            WebSite tempSite;
            foreach (string thisSiteName in tempNames)
            {
                // Empty names from storage are skipped.
                if (thisSiteName == "")
                    continue;

                tempSite = new WebSite(siteDomaim);
                // Only the first object for a name is registered.
                if (Sites[thisSiteName] == null)
                    sites.Add(thisSiteName, tempSite);

                // An InnerAppExp during load leaves the site registered and moves on to the next
                // name. Any other exception propagates and leaves isReady false.
                try
                {
                    tempSite.Load(thisSiteName);
                }
                catch (InnerAppExp)
                {
                }
            }
            isReady = true;
            return tempNames;
        }

        public static bool ValidateCopyRight()
        {
            return true;         
        }

        private static bool _ValidateRegCode(ref string cont)
        {
            int intb = cont.IndexOf("Ж");
            if (cont[intb - 1].Equals('1'))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Takes the 40 characters after the marker, which must start with at least eight digits.
        /// That number plus a fixed offset is read as a UTC file time, and the check fails once the
        /// local time passes it. Any parse or range failure also counts as failed.
        /// </summary>
        private static bool _ValidateTryout(ref string cont)
        {
            int intb = cont.IndexOf("ㄝ");
            string rowDateStr = cont.Substring(intb + 1, 40);            

            Match m = _rgxNum.Match(rowDateStr);
            if (!m.Success)
                return false;
            DateTime lastTime; 

            try
            {
                long temp = long.Parse(m.Groups[1].Value) + 77760000000000;            
                lastTime = DateTime.FromFileTimeUtc( temp ) ;
            }
            catch (Exception )
            {
                return false;
            }           
            if (DateTime.Now > lastTime )
                return false;
            return true;
        }
        
        /// <summary>
        /// 加载指定站点
        /// </summary>
        /// <param name="siteName"></param>
        /// <returns></returns>
        public static bool LoadSite(string siteName)
        {
            // Returns false only for an unknown name. Errors from Load propagate.
            WebSite site = sites[siteName];
            if (site == null)
                return false;

            // A loaded object cannot load again: a new one reads the record and takes its place.
            WebSite newSite = new WebSite(site.IISDomain);
            newSite.Load(site.Name);
            sites.Remove(siteName);
            sites.Add(site.Name, newSite);
            return true;
        }

        public static WebSite NowSite
        {
            get
            {
                // The first registered site, or null when none are registered.
                if (sites != null && sites.Count > 0)
                    return sites.FirstSite;
                return null;
            }
        }  // NowSite
        

    } // SiteManage
}
