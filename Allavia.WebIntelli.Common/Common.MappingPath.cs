/*
 * Rewrites link paths found in HTML into forms that work from a given page. Each By* method tests
 * one path kind with its own pattern, returns false when it does not apply, and fills dstUrl only
 * on a match; the kinds are protocol URLs, "~/" site paths, "$/" component paths and page-relative
 * paths. ByAutoPage tries the protocol, site and page-relative forms in that order and otherwise
 * falls back to the input. ToSiteVirPath goes the other way and turns a page-relative path into a
 * "~/" site path. The page-based conversions count the directory depth of pageVirPath, and their
 * ref string arguments let a caller compute that prefix once and reuse it for later links.
 */
using System;
using System.Text;
using Allavia.Quick;


namespace Allavia.WebIntelli.Common
{
    /// <summary>
    /// 相对路径映射类，主要用于处理Html代码中路径，可将合法的站内路径、页面相对路径映射到标准路径
    /// </summary>
    public class MappingPath
    {
        #region  匹配规则
        // 网络协议
        private static System.Text.RegularExpressions.Regex protocolRg = new System.Text.RegularExpressions.Regex(@"^([a-zA-Z][\w]*:)[\\\/]{1,}(.*)$");
        // 站点虚拟路径
        private static System.Text.RegularExpressions.Regex sitevirRg = new System.Text.RegularExpressions.Regex(@"^(~\/)(.*)$");
        // 页面相对路径，分离出相对部分（“../”和“./”）与其后的路径
        private static System.Text.RegularExpressions.Regex pageRelRg1 = new System.Text.RegularExpressions.Regex(@"^(?:\./)?(\.\./)*((?:[^\/]+/)*.*)$", System.Text.RegularExpressions.RegexOptions.Compiled);
        /// <summary>
        /// Used on a "~/" page path. Group 1 is the whole directory part after "~/", and group 2
        /// captures each directory segment with its trailing slash, e.g. "news/" and "2/" for
        /// "~/news/2/list.aspx".
        /// </summary>
        private static System.Text.RegularExpressions.Regex siteVirRg1 = new System.Text.RegularExpressions.Regex(@"^(?:~/)(([^\/]+/)*)", System.Text.RegularExpressions.RegexOptions.Compiled);
        // 组件虚拟路径
        private static System.Text.RegularExpressions.Regex partvirRg = new System.Text.RegularExpressions.Regex(@"^(\$\/)(.*)$");
        // 相对路径，以尽量少的符号保证正确
        private static System.Text.RegularExpressions.Regex pagerelRg = new System.Text.RegularExpressions.Regex(@"^(../|./|[^\\\/\$\~\<\>]*)");

        /// <summary>
        /// Counts runs of slashes or backslashes, so "a//b" has one separator; the depth loops
        /// below emit Count - 1 prefixes.
        /// </summary>
        private static System.Text.RegularExpressions.Regex slashRg = new System.Text.RegularExpressions.Regex(@"[\/\\]+", System.Text.RegularExpressions.RegexOptions.Compiled);
        #endregion

        #region 处理过程
        // 处理协议型，http://
        public static bool ByProtocol(out string dstUrl, string srcPath)
        {
            dstUrl = "";
            System.Text.RegularExpressions.Match mc1 = protocolRg.Match(srcPath);
            if (!mc1.Success) return false;
            string protocol = mc1.Groups[1].Value;
            string path = mc1.Groups[2].Value;
            FileDo.RegularPath(ref path, false);
            dstUrl = protocol + "//" + path;
            return true;
        }
        /// <summary>
        /// 处理站内绝对路径，～/？/？/？.aspx
        /// </summary>
        public static bool BySiteVirPath(out string dstUrl, string srcPath, string pageVirPath, ref string siteRelPath)
        {
            dstUrl = "";
            System.Text.RegularExpressions.Match mc1 = sitevirRg.Match(srcPath);
            if (!mc1.Success) return false;

            string path = mc1.Groups[2].Value;

            // 如果站内相对路径为空，则需要作路径分析
            if (siteRelPath == "")
            {
                // If the page path has no separators, the link comes back unchanged and
                // siteRelPath stays empty, so the next call tries again.
                dstUrl = srcPath;

                System.Text.RegularExpressions.MatchCollection mcs1 = slashRg.Matches(pageVirPath);
                if (mcs1 == null || mcs1.Count < 1) return true;

                // One "../" per directory level of the page: "~/news/list.aspx" has two separators
                // and gives "../", so "~/img/a.gif" becomes "../img/a.gif". A top-level page gives
                // no prefix, which is stored as "*" so that an empty siteRelPath still means the
                // prefix has not been computed.
                StringBuilder sb = new StringBuilder(30);
                // 作为目录，而不是文件名
                for (int i = mcs1.Count - 1, n = 0; n < i; n++)
                    sb.Append("../");
                siteRelPath = sb.ToString();
                if (siteRelPath == "") siteRelPath = "*";
            }

            if (siteRelPath == "*")
                dstUrl = path;
            else
                dstUrl = siteRelPath + path;
            Todo.DebugOut("[ConvertUrl.BySiteVirPath]   srcPath=" + srcPath + "    dstUrl=" + dstUrl);
            return true;
        }
        /// <summary>
        /// 将页面相对路径转换为站内路径（~/path）
        /// </summary>
        /// <param name="srcPath">页面相对路径</param>
        /// <param name="pageVirPath">当前扩展页面的虚拟路径</param>
        /// <returns></returns>
        public static string ToSiteVirPath(string srcPath, string pageVirPath)
        {
            string dstPath = "";
            // Protocol URLs are returned before any normalization.
            if (ByProtocol(out dstPath, srcPath))
            {
                return dstPath;
            }
            FileDo.RegularPath(ref srcPath, false);
            System.Text.RegularExpressions.Match mc1 = pageRelRg1.Match(srcPath);
            if (!mc1.Success || mc1.Groups.Count < 2) return srcPath;

            // 相对部分“../”的个数，及其后的路径
            int count1 = mc1.Groups[1].Captures.Count;
            string path1 = mc1.Groups[2].Value.Trim();

            FileDo.RegularPath(ref pageVirPath, false);
            System.Text.RegularExpressions.Match mc2 = siteVirRg1.Match(pageVirPath);
            if (!mc2.Success || mc2.Groups.Count < 3) return srcPath;

            int pathCount = mc2.Groups[2].Captures.Count;
            string pageRelPrefix = mc2.Groups[1].Value;

            // 当前页面位于多少级目录中
            int cutNum = pathCount - count1;
            if (cutNum < 0) return srcPath;
            if (cutNum == 0) return "~/" + path1;
            if (count1 == 0) return "~/" + pageRelPrefix + path1;
            {
                // Captures[cutNum - 1] is the last directory kept. Its Index counts from the start
                // of pageVirPath, which includes "~/", while pageRelPrefix starts after it, hence
                // the -2. In the trace above that capture is "news/" with index 2 and length 5, so
                // the prefix is "news/" and the result is "~/news/img/a.gif".
                int ci = mc2.Groups[2].Captures[cutNum - 1].Index;
                int cl = mc2.Groups[2].Captures[cutNum - 1].Length;
                return "~/" + pageRelPrefix.Substring(0, ci + cl - 2) + path1;
            }
        }
        /// <summary>
        /// 处理组件虚拟路径
        /// </summary>
        public static bool ByPartVirPath(out string dstUrl, string srcPath, string pageVirPath, string partName, ref string partRelPath)
        {
            dstUrl = "";
            System.Text.RegularExpressions.Match mc1 = partvirRg.Match(srcPath);
            if (!mc1.Success) return false;

            string path = mc1.Groups[2].Value;

            // 如果组件路径不存在，则需要作路径分析
            if (partRelPath == "")
            {
                dstUrl = srcPath;

                System.Text.RegularExpressions.MatchCollection mcs1 = slashRg.Matches(pageVirPath);
                if (mcs1 == null || mcs1.Count < 1) return true;

                // Same depth count as BySiteVirPath, but the prefix also enters "~parts/" and the
                // component folder: "$/img/a.gif" on "~/news/list.aspx" for component "poll" gives
                // "../~parts/poll/img/a.gif".
                StringBuilder sb = new StringBuilder(30);
                // 作为目录，而不是文件名
                for (int i = mcs1.Count - 1, n = 0; n < i; n++)
                    sb.Append("../");
                sb.Append("~parts/");
                sb.Append(partName + "/");
                partRelPath = sb.ToString();
                if (partRelPath == "") partRelPath = "*";
            }

            if (partRelPath == "*")
                dstUrl = path;
            else
                dstUrl = partRelPath + path;
            Todo.DebugOut("[ConvertUrl.ByPartVirPath]   srcPath=" + srcPath + "    dstUrl=" + dstUrl);
            return true;
        }
        /// <summary>
        /// 处理相对路径
        /// </summary>
        public static bool ByPageRelPath(out string dstUrl, string srcPath)
        {
            dstUrl = "";
            if (!pagerelRg.IsMatch(srcPath)) return false;

            // 对于空路径链接来说，ASP.NET显示当前文档，而非空
            if (srcPath == "#") dstUrl = "";
            else dstUrl = srcPath;
            return true;
        }
        /// <summary>
        /// 根据“srcPath”和“pageVirPath”判断应该选用什么方法进行解析
        /// </summary>
        public static string ByAutoPage(string srcPath, string pageVirPath, ref string pageRelPath)
        {
            string dstUrl = "";
            // The protocol is checked on the raw path, and the path is normalized before the "~/"
            // and relative checks; "$/" component paths are not handled here. pageRelPath is the
            // caller's cached prefix for BySiteVirPath and is filled on first use.
            if (ByProtocol(out dstUrl, srcPath))
            {
                return dstUrl;
            }
            FileDo.RegularPath(ref srcPath, false);
            if (BySiteVirPath(out dstUrl, srcPath, pageVirPath, ref pageRelPath))
            {
                return dstUrl;
            }
            else if (ByPageRelPath(out dstUrl, srcPath))
            {
                return dstUrl;
            }

            return srcPath;
        }
        public static string ByAutoPage(string srcPath, string pageVirPath)
        {
            string dstUrl = "";
            // A fresh, empty prefix is used, so each call recomputes the page depth; otherwise
            // this works like the overload above.
            string pageRelPath = "";
            if (ByProtocol(out dstUrl, srcPath))
            {
                return dstUrl;
            }
            FileDo.RegularPath(ref srcPath, false);
            if (BySiteVirPath(out dstUrl, srcPath, pageVirPath, ref pageRelPath))
            {
                return dstUrl;
            }
            else if (ByPageRelPath(out dstUrl, srcPath))
            {
                return dstUrl;
            }

            return srcPath;
        }
        #endregion
    }
}
