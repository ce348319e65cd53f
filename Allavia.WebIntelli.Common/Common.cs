/*
 * Holds application-wide settings, read once from the XML file Admin\App_Data\CommmonConst.define
 * under the application root. The static constructor loads that file, resolves the work paths for
 * the archive tool and the temporary folder, and reads three connection strings. Every other
 * member reads the same in-memory document, and the write methods change it and save it back to
 * disk. Work paths may refer to other work paths with %_name_% or to appSettings keys with
 * *_name_*, and ReadPath resolves these. The class also runs the external archive tool, validates
 * user-entered names and titles, and derives site and admin URLs from the current request.
 */
using System;
using System.Data;
using System.Web;
using Allavia.Quick;
using System.Configuration;

namespace Allavia.WebIntelli.Common
{
    /// <summary>
    /// 常规设置
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// The single loaded configuration document shared by all members. The write methods change
        /// it and call Save, so later reads in the same AppDomain see the changes.
        /// </summary>
        static XmlDoc CommonConstDom = new XmlDoc();
        static string TemporaryPath = "";
        static string UnrarToolFile = "";
        static string _factoryConnStr = "";
        static string _allSiteConnStr = "";
        static string _siteConnStr = "";
        /// <summary>
        /// 静态构造函数
        /// </summary>
        static Common()
        {
            // read constants
            string defineFile = HttpRuntime.AppDomainAppPath + "Admin\\App_Data\\CommmonConst.define";
            // Must load first, because ReadPath and ReadConnectionString query this document. A
            // failure here or in the two ReadPath calls is not caught, and an exception from a
            // static constructor leaves the class unusable for the rest of the AppDomain.
            CommonConstDom.Load(defineFile);
            UnrarToolFile = ReadPath("UnrarToolFile");
            TemporaryPath = ReadPath("TemporaryPath");

            // Each connection string is read in its own try, so one failing read leaves the others
            // set; a failed one stays empty.
            try { _factoryConnStr = ReadConnectionString("FactoryConnectionString"); }
            catch (Exception ex) { Todo.DebugOut("[Common] 初始化 FactoryConnectionString 出现异常：" + ex.Message); }
            try { _allSiteConnStr = ReadConnectionString("AllSiteConnectionString"); }
            catch (Exception ex) { Todo.DebugOut("[Common] 初始化 AllSiteConnectionString 出现异常：" + ex.Message); }
            try
            {
                _siteConnStr = ReadConnectionString("SiteConnectionString");
                // The placeholder *_datapath_* becomes the path of the application's App_Data
                // folder.
                _siteConnStr = _siteConnStr.Replace("*_datapath_*", HttpRuntime.AppDomainAppPath + "App_Data");
            }
            catch (Exception ex) { Todo.DebugOut("[Common] 初始化 SiteConnectionString 出现异常：" + ex.Message); }
        }
        /// <summary>
        /// 工厂连接字符串
        /// </summary>
        public static string FactoryConnectionString
        {
            get
            {
                return _factoryConnStr;
            }
        }
        /// <summary>
        /// 所有站点连接字符串
        /// </summary>
        public static string AllSiteConnectionString
        {
            get
            {
                return _allSiteConnStr;
            }
        }
        /// <summary>
        /// 站点连接字符串
        /// </summary>
        public static string SiteConnectionString
        {
            get
            {
                return _siteConnStr;
            }
        }
        /// <summary>
        /// 写站点连接字符串和站点路径
        /// </summary>
        public static bool WriteConnStrAndSitePath(string sitePath, string connStr)
        {
            // Both attributes change in memory before a single save. If the second element is
            // missing or a set fails, the first change stays in the in-memory document unsaved and
            // false is returned. _siteConnStr is updated before Save, so it holds the new value
            // even when saving fails.
            XmlElem tempElem = CommonConstDom.GetElem("//workPath/path[@name='AllSitesRootPath']");
            if (tempElem == null) return false;
            if (!tempElem.SetAttr("value", sitePath)) return false;
            tempElem = CommonConstDom.GetElem("//connectionStrings/connString[@name='SiteConnectionString']");
            if (tempElem == null) return false;
            if (!tempElem.SetAttr("value", connStr)) return false;
            _siteConnStr = connStr;
            if (!CommonConstDom.Save()) return false;

            return true;
        }
        #region 
        /// <summary>
        /// 读连接字符串
        /// </summary>
        private static string ReadConnectionString(string name)
        {
            // Returns "" when no connString element has that name.
            XmlElem tempElem = CommonConstDom.GetElem("//connectionStrings/connString[@name=" + XPathLiteral(name) + "]");
            if (tempElem != null)
                return tempElem["value"];
            return "";
        }
        /// <summary>
        /// 将字符串转换为XPath字面量
        /// </summary>
        private static string XPathLiteral(string value)
        {
            // Picks a quoting that XPath 1.0 can express: single quotes when the value has no
            // apostrophe, double quotes when it has no double quote, otherwise a concat of pieces.
            // For a'b"c the result is concat('a',"'",'b"c'). Null is treated as an empty string.
            if (value == null) value = "";
            if (value.IndexOf('\'') < 0) return "'" + value + "'";
            if (value.IndexOf('"') < 0) return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }
        #endregion


        #region 管理员设置
        /// <summary>
        /// 写管理员密码
        /// </summary>
        public static bool WriteAdminPassword(string name,string newPwd)
        {
            // Finds the adminUser element by name, stores newPwd as given in its password
            // attribute, and saves the file. Returns false when the user is missing or when the
            // set or the save fails.
            XmlElem tempElem = CommonConstDom.GetElem("//adminUsers/adminUser[@name=" + XPathLiteral(name) + "]");
            if (tempElem == null) return false;
            if (!tempElem.SetAttr("password", newPwd)) return false;
            if (!CommonConstDom.Save()) return false;
            
            return true;
        }
        /// <summary>
        /// 读管理员密码
        /// </summary>
        public static string ReadAdminPassword(string name)
        {
            // Returns "" when no admin user has that name.
            XmlElem tempElem = CommonConstDom.GetElem("//adminUsers/adminUser[@name=" + XPathLiteral(name) + "]");
            if (tempElem != null)
                return tempElem["password"];
            return "";
        }
        #endregion


        #region 压缩功能
        /// <summary>
        /// 创建一个临时目录
        /// </summary>
        static public string CreateTmporary()
        {
            try
            {
                string randName;
                string dir;
                for (int n = 0; n < 20; n++)
                {
                    randName = Todo.UniqueValue;
                    dir = TemporaryPath + randName + "\\";
                    if (!FolderDo.IsExists(dir))
                    {
                        FolderDo.Create(dir);
                        return dir;
                    }
                }

                return "";
            }
            catch (Exception ex) { Todo.DebugOut("Create Tempory Folder Error: " + ex.Message); return ""; }
        }
        #endregion

        #region 工作目录配置
        #region 字段类型
        /// <summary>
        /// 获取字段类型
        /// </summary>
        static public DataTable GetFieldType()
        {
            try
            {
                // Builds a two-column table of the configured field types, leaving out any whose
                // name starts with "sys_" in any letter case.
                DataTable dt = DataDo.CreateDataTableBy("name,title");
                DataRow dr = null;
                System.Xml.XmlNodeList nodes = CommonConstDom.GetNodes("//dataFieldType/type");
                string n = "";
                string t = "";
                foreach (System.Xml.XmlNode node in nodes)
                {
                    dr = dt.NewRow();
                    // A type node without a name or title attribute makes this throw, and the
                    // method then returns null instead of a table.
                    n = node.Attributes["name"].Value;
                    t = node.Attributes["title"].Value;
                    if (tNameRg.IsMatch(n))
                        continue;
                    dr["name"] = n;
                    dr["title"] = t;
                    dt.Rows.Add(dr);
                }
                return dt;
            }
            catch (Exception ex) { Todo.DebugOut("获取字段类型出错: " + ex.Message); return null; }
        }
        static System.Text.RegularExpressions.Regex tNameRg = new System.Text.RegularExpressions.Regex(@"^sys_.*", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        #endregion


        /// <summary>
        /// 解压缩文件
        /// </summary>
        static public bool UncompressFile(string srcRarFile, string dstFolder)
        {
            try
            {
                // Blocks until the archive tool exits and counts only exit code 0 as success. "--"
                // ends the switch list, so a path starting with "-" is read as a name, and
                // QuoteArgument keeps paths with spaces in one argument.
                System.Diagnostics.Process hp = System.Diagnostics.Process.Start(UnrarToolFile, "x -w -o+ -- " + QuoteArgument(srcRarFile) + " " + QuoteArgument(dstFolder));
                hp.WaitForExit();
                return hp.ExitCode == 0;
            }
            catch (Exception ex) { Todo.DebugOut("Uncompress RarFile '" + srcRarFile + "' Error: " + ex.Message); return false; }
        }
        /// <summary>
        /// 压缩文件/目录
        /// </summary>
        static public bool CompressFolder(string srcFolder, string dstRarFile)
        {
            try
            {
                // Same process handling as UncompressFile; the archive file comes first, then the
                // folder to add.
                System.Diagnostics.Process hp = System.Diagnostics.Process.Start(UnrarToolFile, "a -r -ep1 -- " + QuoteArgument(dstRarFile) + " " + QuoteArgument(srcFolder));
                hp.WaitForExit();
                return hp.ExitCode == 0;
            }
            catch (Exception ex) { Todo.DebugOut("Compress Folder '" + srcFolder + "' Error: " + ex.Message); return false; }
        }
        /// <summary>
        /// 将字符串转换为带引号的命令行参数
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // Quotes one argument so that Windows command-line parsing splits it back exactly.
            // Backslashes are counted and only written once the next character is known: before a
            // quote they are doubled plus one to escape it, before anything else they stay as they
            // are, and at the end they are doubled so the closing quote is not escaped. For
            // example C:\dir\ becomes "C:\dir\\" and a"b becomes "a\"b".
            if (value == null) value = "";
            System.Text.StringBuilder sb = new System.Text.StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\') { backslashes++; continue; }
                if (c == '"')
                    sb.Append('\\', backslashes * 2 + 1);
                else
                    sb.Append('\\', backslashes);
                sb.Append(c);
                backslashes = 0;
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }
        #endregion

        #region 用户信息提交验证
        /// <summary>
        /// Accepts 6 to 16 characters made only of lowercase ASCII letters, digits and underscore.
        /// </summary>
        static private System.Text.RegularExpressions.Regex vNameRg = new System.Text.RegularExpressions.Regex(@"^[_a-z0-9]{6,16}$");
        static private System.Text.RegularExpressions.Regex vTitleRg = new System.Text.RegularExpressions.Regex(@"^[a-zA-Z\u4e00-\u9fa5][-_a-zA-Z$.\(\)0-9\u4e00-\u9fa5]*$");
        /// <summary>
        /// Any one of / * space &gt; &lt; ? | : ' " \ makes a file name invalid, and
        /// ValidateFileName also requires 1 to 39 characters. In all three validators a null value
        /// makes IsMatch throw ArgumentNullException.
        /// </summary>
        static private System.Text.RegularExpressions.Regex vFileNameRg = new System.Text.RegularExpressions.Regex(@"[\/\* \>\<\?\|\:\'\""\\]");
        static public bool ValidateName(string value)
        {
            return vNameRg.IsMatch(value);
        }
        static public bool ValidateTitle(string value)
        {
            return vTitleRg.IsMatch(value) && value.Length < 40;
        }
        static public bool ValidateFileName(string value)
        {
            return (!vFileNameRg.IsMatch(value)) && (value.Length > 0) && (value.Length < 40);
        }
        #endregion

        #region 获取帮助系统的地址
        static private System.Text.RegularExpressions.Regex vUrlRg =
            new System.Text.RegularExpressions.Regex(@"^(http://[^/\?#]+/[\w/]*)admin", System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// 工厂网址，即绝对路径为"http://*/.../Admin/"
        /// </summary>
        static public string GetFactoryFullUrl()
        {
            System.Text.RegularExpressions.Match mc1 = vUrlRg.Match(NowRequest._.Url.AbsoluteUri.ToLower());
            if (mc1.Success)
                return mc1.Groups[1].Value + "Admin/";
            return "";
        }
        /// <summary>
        /// 站点的绝对路径，为“http://*/.../”
        /// </summary>
        static public string GetSiteRootUrl()
        {
            System.Text.RegularExpressions.Match mc1 = vUrlRg.Match(NowRequest._.Url.AbsoluteUri.ToLower());
            if (mc1.Success)
                return mc1.Groups[1].Value;
            return "";
        }
        #endregion

        #region    用户配置工作目录文件
        /// <summary>
        /// 读取工作目录，name不放置引用
        /// </summary>
        public static string GetPath(string name)
        {
            return ReadPath(name);
        }
        /// <summary>
        /// 读取工作目录，path可以放置引用
        /// </summary>
        public static string GetPathByPath(string path)
        {
            // Only the first %_name_% reference is resolved, but every occurrence of that same
            // token is replaced. The value comes from ReadPath, which resolves its own references,
            // so "%_TemporaryPath_%x" becomes the temporary path followed by "x".
            System.Text.RegularExpressions.Match mc1 = replaceRg.Match(path);
            if (mc1.Success)
            {
                string name = mc1.Groups[1].Value;
                // 递归查找
                string subPath = ReadPath(name);
                path = path.Replace("%_" + name + "_%", subPath);
            }
            FileDo.RegularPath(ref path, true);
            return path;
        }
        /// <summary>
        /// 读取工作目录，放置站点引用，其它引用无效
        /// </summary>
        public static string GetPathBySite(string path, string siteRootPath)
        {
            // Only a first reference named SiteRootPath is replaced, with the caller's
            // siteRootPath; any other first reference leaves the path as written.
            System.Text.RegularExpressions.Match mc1 = replaceRg.Match(path);
            if (mc1.Success)
            {
                string name = mc1.Groups[1].Value;
                if (name == "SiteRootPath")
                {
                    path = path.Replace("%_SiteRootPath_%", siteRootPath);
                }
            }
            FileDo.RegularPath(ref path, true);
            return path;
        }
        /// <summary>
        /// 读取工作目录
        /// </summary>
        private static string ReadPath(string name)
        {
            // AllSitesRootPath always resolves to the application root directory, whatever the
            // file stores under that name.
            if (name == "AllSitesRootPath") // 部分工作目录需要特殊处理
                return HttpRuntime.AppDomainAppPath;


            string path = "";
            XmlElem tempElem = CommonConstDom.GetElem("//workPath/path[@name=" + XPathLiteral(name) + "]");
            if (tempElem == null) return "";
            else
                path = tempElem["value"];


            if (string.IsNullOrEmpty(path)) return "";

            // 寻找引用字符串
            System.Text.RegularExpressions.Match mc1 = replaceRg.Match(path);
            if (mc1.Success)
            {
                string name1 = mc1.Groups[1].Value;
                // 递归查找
                string subPath = ReadPath(name1);
                path = path.Replace("%_" + name1 + "_%", subPath);
                FileDo.RegularPath(ref path, true);
                return path;
            }
            // 处理"*_xxx_*"的引用
            mc1 = wcReplaceRg.Match(path);
            if (mc1.Success)
            {
                string name1 = mc1.Groups[1].Value;
                // 查找
                string val1 = System.Configuration.ConfigurationSettings.AppSettings[name1];
                path = path.Replace("*_" + name1 + "_*", val1);
            }
            FileDo.RegularPath(ref path, true);
            return path;
        }

        /// <summary>
        /// Reference names are ASCII letters only, so %_Temp1_% is not taken as a reference.
        /// ReadPath uses these patterns from the static constructor, which works because all static
        /// field initializers run before the static constructor body.
        /// </summary>
        private static System.Text.RegularExpressions.Regex replaceRg = new System.Text.RegularExpressions.Regex(@"%_([a-zA-Z]+)_%");
        private static System.Text.RegularExpressions.Regex wcReplaceRg = new System.Text.RegularExpressions.Regex(@"\*_([a-zA-Z]+)_\*");

        /// <summary>
        /// 读取数据类型配置
        /// </summary>
        public static string GetFieldTypeAttr(string typeName, string attrName)
        {
            XmlElem tempElem = CommonConstDom.GetElem("//dataFieldType/type[@name=" + XPathLiteral(typeName) + "]");
            if (tempElem == null) return "";
            // The attribute name is trimmed before lookup; returns "" when the type is missing.
            return tempElem[attrName.Trim()];
        }
        /// <summary>
        /// 读取数据类型配置
        /// </summary>
        public static string GetFieldTypeDbCmd(string typeName)
        {
            XmlElem tempElem = CommonConstDom.GetElem("//dataFieldType/type[@name=" + XPathLiteral(typeName) + "]");
            if (tempElem == null) return "";
            // The dbCmd attribute wins when it is non-empty; otherwise dbType is returned.
            string val1 = tempElem["dbCmd"];
            if (!string.IsNullOrEmpty(val1)) return val1;
            return tempElem["dbType"];
        }
        /// <summary>
        /// 读取栏目模板配置
        /// </summary>
        public static string GetColumnTemplateXml(string tempName)
        {
            XmlElem tempElem = CommonConstDom.GetElem("//columnTemplates/columnTemplate[@name=" + XPathLiteral(tempName) + "]");
            if (tempElem == null) return "";
            // Returns the inner XML of the named template, or "" when there is none.
            return tempElem.InnerXml;
        }
        /// <summary>
        /// 获取网站前台不应被发布到网站的文件
        /// </summary>
        public static string[] GetUnpublishFiles()
        {
            // Only file elements whose name attribute is 'sys' are listed, and the array holds
            // each one's value attribute in document order.
            System.Xml.XmlNodeList ns = CommonConstDom.GetNodes("//unpublishFiles/file[@name='sys']");
            string[] ss = new string[ns.Count];
            int n = 0;
            foreach (System.Xml.XmlNode node in ns)
            {
                ss[n++] = XmlDo.GetAttr("value", node);
            }
            return ss;
        }
        #endregion
    }
}
