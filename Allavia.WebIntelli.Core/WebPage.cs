/*
 * Ties an .aspx page file to a companion ".define" definition file and keeps their virtual and
 * physical paths in step. A FileManage creates the object, and Load, ConvertFromHtml, Clone or
 * Move then set the paths and a PdfAccess. ConvertFromHtml runs _GetPagePath, then _MergeHtml,
 * which writes the page and fills nvCol with title, keywords and description, then _CreatePdf,
 * which hands nvCol and the collected script and style links to the new PdfAccess. The control and
 * page-data methods delegate to _pdfAccess, so one of those four setup calls must come first or
 * they fail on a null reference.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Specialized;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Allavia.Quick;
using Allavia.WebIntelli.Common;
using Allavia.WebIntelli.Data;

namespace Allavia.WebIntelli.Core
{
    /// <summary>
    /// 页面对象(由管理器创建).提供存取页面的接口.
    /// </summary>
    public class WebPage:GenericBaseClass
    {        
        /// <summary>
        /// Set once by the static constructor from Common.GetPath; shared by every page object.
        /// </summary>
        private static readonly string EndPageTemplateFile;        
        private static readonly string PDFTemplateFile;       
        private static readonly string FactoryPartsPath;
        
        //去掉头部和体部标识，抽出内容
        private static Regex htmlRg = new Regex(@"(<head[^>/]*>)([^\0]*)</head>[^\0]*(<body[^>/]*>)([^\0]*)</body>", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        //head合法元素       
        private static Regex titleRg = new Regex(@"<title[^<>]*>([^\x00]*)<\/\s*title\s*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Only self-closing meta tags ending in "/&gt;" match, and no spaces are allowed around
        /// "=" here, unlike descRg.
        /// </summary>
        private static Regex kwRg = new Regex(@"<meta[^<>]*name=(""keywords""|'keywords')[^<>]*/>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static Regex descRg = new Regex(@"<meta[^<>]*name\s*=\s*(""description""|'description')[^<>]*/>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Group 2 holds a double-quoted href and group 3 a single-quoted one; only hrefs ending in
        /// "css" match, e.g. href="skin/site.css" gives group 2 "skin/site.css".
        /// </summary>
        private static Regex cssRg = new Regex(@"<link[^\>]*href=(""([^""]*css)""|'([^']*css)')[^\>]*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Matches a script tag whose src ends in "js" and whose inner text holds no angle
        /// brackets; groups 2 and 3 hold the double- or single-quoted URL.
        /// </summary>
        private static Regex jsRg = new Regex(@"<script[^\>]*src=(""([^""]*js)""|'([^']*js)')[^\>]*>[^\<\>]*</script>", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        //meta属性中的content
        private static Regex contRg = new Regex(@"content\s*=\s*(""([^""]*)""|'([^']*)')", RegexOptions.IgnoreCase);

        //装载各相关文件路径
        static WebPage()
        {            
            // If GetPath throws, the error is only logged, and that field and any later ones in
            // this block stay null.
            try
            {
                EndPageTemplateFile = Common.Common.GetPath("EndPageTemplateFile");
                PDFTemplateFile = Common.Common.GetPath("PDFTemplateFile");
                FactoryPartsPath = Common.Common.GetPath("PartsPath");
            }
            catch (Exception ex)
            {
                Todo.DebugOut("static WebPage error:" + ex.Message);
            }
        }


        //站点对象
        private WebSite _ownerSite = null;
        /// <summary>
        /// Taken from the FileManage in the constructor.
        /// </summary>
        public WebSite OwnerSite { get { return _ownerSite; } }
        //本站点的部件路径(带后缀"\")
        readonly string InSitePartsPath = "";
        //本站点的程序集路径(带后缀"\")
        readonly string InSiteBinPath = "";
        //取得页面文件的管理器对象
        private FileManage _ownerMgr = null;
        //页面文件虚拟路径
        private string _aspxVirPath = "";
        public string AspxVirtualPath { get { return _aspxVirPath; } }
        //页面文件绝对路径
        private string _aspxFullPath = "";
        //页面定义文件虚拟路径
        private string _pdfVirPath = "";
        public string PdfVirtualPath { get { return _pdfVirPath; } }
        //页面定义文件物理路径
        private string _pdfFullPath = "";
        //父目录全路径
        private string _parFullPath = "";
        public string ParentFullPath { get { return _parFullPath; } }
        //父目录虚拟路径
        private string _parVirPath = "";
        //页面定义文件存取对象
        private PdfAccess _pdfAccess = null;
        /// <summary>
        /// Null until Load, ConvertFromHtml, Clone or Move creates it.
        /// </summary>
        internal PdfAccess PdfAccess { get { return _pdfAccess; } }
        //meta集合
        private NameValueCollection nvCol = null;


        //仅供本类的外在FileManage中调用
        internal WebPage(FileManage fm)
        {
            // The readonly site paths can only be assigned here. If fm is null, the exception is
            // logged and the object is left with no manager, so Load then does nothing.
            try
            {
                _isReady = false;
                _ownerMgr = fm;
                _ownerSite = fm.OwnerSite;
                InSitePartsPath = _ownerSite.PartsPath;
                InSiteBinPath = _ownerSite.BinPath;
            }
            catch (Exception ex)
            {
                Todo.DebugOut("构造 WebPage error:" + ex.Message);
            }
        }

        /// <summary>
        /// done is overwritten by each delete, so the result is that of the last delete attempted;
        /// a file that doesn't exist leaves it unchanged.
        /// </summary>
        internal bool ClearSelf()
        {
            bool done = true;
            if (FileDo.IsExists(_aspxFullPath)) done = FileDo.Delete(_aspxFullPath);
            if (FileDo.IsExists(_pdfFullPath)) done = FileDo.Delete(_pdfFullPath);
            return done;
        }

        /// <summary>
        /// pageFile is resolved through the manager; the definition file is the page name plus
        /// ".define", e.g. "news/a.aspx" gives "news/a.aspx.define".
        /// </summary>
        internal void Load(string pageFile)
        {
            // Without a manager all paths stay empty and _pdfAccess stays null.
            if (_ownerMgr == null) return;
            _aspxVirPath = _ownerMgr.GetVirtualPath(pageFile);
            _aspxFullPath = _ownerMgr.GetFullPath(pageFile);

            string pdfFile = pageFile + ".define";
            _pdfVirPath = _ownerMgr.GetVirtualPath(pdfFile);
            _pdfFullPath = _ownerMgr.GetFullPath(pdfFile);

            _parVirPath = FileDo.GetParentPath(_aspxVirPath);
            _parFullPath = FileDo.GetParentPath(_aspxFullPath);

            // Created last because PdfAccess receives this object and the definition path just
            // set.
            _pdfAccess = new PdfAccess(_pdfFullPath, this);
        }


        internal bool ConvertFromHtml(string htmlFullPath)
        {
            // An empty path fails at once, before any file is touched.
            if (htmlFullPath=="") return false;
            try
            {
                // "" means the file is missing or its extension is not htm/html.
                string pagePath = _GetPagePath(htmlFullPath);
                if (pagePath == "") return false;
                string pageVirtual = _ownerMgr.GetVirtualPath(pagePath);

                string userfilesText;
                // Must run before _CreatePdf: it writes the .aspx and fills nvCol, which
                // _CreatePdf consumes.
                bool done = _MergeHtml(htmlFullPath, pagePath, pageVirtual, out userfilesText);
                if (!done) return false;

                done = _CreatePdf(htmlFullPath, pagePath, "convert", userfilesText);
                if (!done) return false;

                // Paths are only replaced after both the page and its definition file were
                // created.
                _aspxFullPath = pagePath;
                _parFullPath = FileDo.GetParentPath(pagePath);
                _pdfFullPath = pagePath + ".define";

                _aspxVirPath = _ownerMgr.GetVirtualPath(pagePath);
                _parVirPath = FileDo.GetParentPath(_aspxVirPath);
                // Replaces the value _CreatePdf stored, which was the page's own virtual path.
                _pdfVirPath = _aspxVirPath + ".define";
                return true;
            }
            catch (InnerAppExp ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Any other exception is wrapped with code -1; InnerAppExp is passed on above
                // unchanged.
                throw new InnerAppExp("ConvertFromHtml", ex, -1);
            }
        }

        /// <summary>
        /// Copies srcPage's page and definition files into dstVirFolder under a free name, gives
        /// every control in the copy a new id with its own .ascx, and makes this object point at
        /// the copy.
        /// </summary>
        internal bool Clone(WebPage srcPage, string dstVirFolder)
        {
            try
            {                
                string dstFullFolder = _ownerMgr.GetFullPath(dstVirFolder);
                string sPdfFullPath = srcPage._pdfFullPath;
                string sAspxFullPath = srcPage._aspxFullPath;

                // The concatenations below append the page name straight onto both folder strings,
                // so they rely on these calls ending each folder with a separator.
                FileDo.RegularPath(ref dstFullFolder, true);
                FileDo.RegularPath(ref dstVirFolder, true);

                string tname = FileDo.GetMainName(sAspxFullPath);
                Todo.DebugOut("WebPage.CreateByClone  tname=" + tname);
                // UniqueName may change tname through ref; the changed name is reused for the
                // virtual paths so they match the file actually written.
                string dAspxFullPath = FileDo.UniqueName(dstFullFolder, ref tname, "aspx");
                string dPdfFullPath = dAspxFullPath + ".define";


                //1.复制页面文件
                if (!FileDo.CopyEx(sAspxFullPath, dAspxFullPath)) return false;
                //2.复制页面定义文件
                if (!FileDo.SureInexists(dPdfFullPath)) return false;
                // The destination definition path is cleared first so the copy lands on a fresh
                // file.
                if (!FileDo.CopyEx(sPdfFullPath, dPdfFullPath)) return false;


                //3.替换 页面对象的各属性
                _parFullPath = dstFullFolder;
                // Set before the control loop because XmlDoc below opens the copied definition
                // file.
                _aspxFullPath = dAspxFullPath;
                _pdfFullPath = dPdfFullPath;

                _parVirPath = dstVirFolder;
                _aspxVirPath = dstVirFolder + tname + ".aspx";
                _pdfVirPath = dstVirFolder + tname + ".aspx.define";

                //4.更改页面定义文件中的部件id
                XmlDoc pdfDom = new XmlDoc(_pdfFullPath);
                // An unreadable definition file stops the clone with false.
                if (!pdfDom.IsReady) return false;
                Todo.DebugOut("WebPage.CreateByClone  pdfDom=" + pdfDom);


                // Every ctrl element in the document is taken, whatever its depth.
                XmlNodeList ctrls = pdfDom.GetNodes("//ctrl");
                if (ctrls == null) return false;

                bool bMod = true;
                string ctrlId;
                string typeName;
                string newId;
                string subPath;
                string sFilePath;
                string dFilePath;

                foreach (XmlNode ctrl in ctrls)
                {
                    // "id" names the control's .ascx file and "name" is its type, used as the
                    // sub-folder under the site's parts path.
                    ctrlId = XmlDo.GetAttr("id", ctrl);
                    typeName = XmlDo.GetAttr("name", ctrl);
                    //取一个本站点部件目录下还未被占用的唯一值                    
                    newId = Todo.UniqueValue;
                    subPath = InSitePartsPath + typeName + "\\";
                    sFilePath = subPath + ctrlId + ".ascx";
                    dFilePath = "";
                    // Ends only when a candidate file name is found that is not on disk.
                    while (true)
                    {
                        dFilePath = subPath + newId + ".ascx";
                        if (!FileDo.IsExists(dFilePath)) break;
                        newId = Todo.UniqueValue;
                    }

                    //复制部件文件
                    if (FileDo.IsExists(sFilePath)&&FileDo.Copy(sFilePath, subPath, newId + ".ascx"))
                        XmlDo.SetAttr("id", newId, ctrl);
                    else
                        bMod = false;                    
                }
                // The file is saved only when every control file was copied. If any copy fails,
                // the copied page is removed again, so no page shares the source page's ids.
                if (bMod) pdfDom.Save();
                else
                {
                    FileDo.Delete(_aspxFullPath);
                    FileDo.Delete(_pdfFullPath);
                    return false;
                }

                // Rebuilt on the copied definition after the new ids were saved, so the style
                // refresh sees the new ids.
                _pdfAccess = new PdfAccess(_pdfFullPath, this);
                _pdfAccess.FreshAllCtrlStyle();
                Todo.DebugOut("[WebPage.Clone]  结束，返回true");
                return true;                
            }
            catch (InnerAppExp ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new InnerAppExp("WebPage.CreateByClone", ex, -1);
            }
        }

        /// <summary>
        /// Same copy steps as Clone, but the control ids and their .ascx files are kept, and the
        /// source page and definition files are deleted at the end.
        /// </summary>
        internal bool Move(string dstVirFolder)
        {
            try
            {
                // Unlike Clone, the folder is normalised before it is turned into a full path.
                FileDo.RegularPath(ref dstVirFolder, true);
                string dstFullFolder = _ownerMgr.GetFullPath(dstVirFolder);
                string sPdfFullPath = _pdfFullPath;
                string sAspxFullPath = _aspxFullPath;

                string tname = FileDo.GetMainName(sAspxFullPath);
                string dAspxFullPath = FileDo.UniqueName(dstFullFolder, ref tname, "aspx");
                string dPdfFullPath = dAspxFullPath + ".define";

                //1.复制页面文件
                if (!FileDo.CopyEx(sAspxFullPath, dAspxFullPath)) return false;
                //2.复制页面定义文件
                if (!FileDo.SureInexists(dPdfFullPath)) return false;
                if (!FileDo.CopyEx(sPdfFullPath, dPdfFullPath)) return false;


                //3.替换 页面对象的各属性
                _parFullPath = dstFullFolder;
                _aspxFullPath = dAspxFullPath;
                _pdfFullPath = dPdfFullPath;

                _parVirPath = dstVirFolder;
                _aspxVirPath = dstVirFolder + tname + ".aspx";
                _pdfVirPath = dstVirFolder + tname + ".aspx.define";

                // Rebuilt on the moved definition before the originals are deleted.
                _pdfAccess = new PdfAccess(_pdfFullPath, this);
                _pdfAccess.FreshAllCtrlStyle();

                //4.清理原有的文件
                FileDo.SureInexists(sAspxFullPath);
                // Deletion happens only after both copies succeeded, so a failed move leaves the
                // source in place.
                FileDo.SureInexists(sPdfFullPath);
                return true;
            }
            catch (InnerAppExp ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new InnerAppExp("WebPage.CreateByClone", ex, -1);
            }
        }

        //取得转换后页面文件的路径(同名文件已存在时调整名称)
        private string _GetPagePath(string htmlFullPath)
        {
            // Returns "" when the HTML file does not exist.
            FileInfo fi = new FileInfo(htmlFullPath);
            if (!fi.Exists) return "";

            string fPath;
            string fName;
            string fExt;
            FileDo.GetPath(htmlFullPath, out fPath, out fName, out fExt);
            fExt = fExt.ToLower();
            // ToLower lets "HTM" or "Html" pass; any other extension gives "".
            if (fExt != "htm" && fExt != "html") return "";

            string templateFullPath = "";
            while (true)
            {
                // The page goes next to the HTML file, e.g. "intro.html" gives "intro.aspx" in the
                // same folder.
                templateFullPath = fi.DirectoryName +
                    "//" + fName + ".aspx";
                if (!FileDo.IsExists(templateFullPath)) return templateFullPath;
                fName = Todo.AdjustName(fName);
            }
        }

        //返回值
        //1.获得的用户文件链接存到userFilesText中；
        //2.合并转换出的文件内容到页面上；
        //3.合并DefaultEnd.aspx到页面上                
        private bool _MergeHtml(string htmlTemp, string pageFullPath, string pageVirPath,
                    out string userFilesText)
        {
            // Assigned first inside try so the out value is set on every return path.
            try
            {
                userFilesText = "";
                // An empty load ends the merge with false.
                string deText = FileDo.LoadByGB(htmlTemp);
                if (deText == "") return false;
                // The end-page template from the static path supplies the frame into which head
                // and body are merged.
                string EndText = FileDo.LoadByGB(EndPageTemplateFile);
                if (EndText == "") return false;

                //略去文件的无用部分
                Match m = htmlRg.Match(deText);
                // The source must contain both head and body elements; otherwise the merge fails.
                if (!m.Success) return false;
                string h1 = m.Groups[1].Value;
                string head = m.Groups[2].Value;
                string h2 = m.Groups[3].Value;
                string body = m.Groups[4].Value;

                //抽出文件中的元属性
                //依次提取Info->KEYWORDS,DESCRIPTION
                string pageTitle = "";
                string keywords = "";
                string description = "";
                Match mg = titleRg.Match(head);
                if (mg.Success)
                {
                    // The title text is kept for the meta collection and the whole title element
                    // is removed from head so it is not merged twice.
                    pageTitle = mg.Groups[1].Value.Trim();
                    Todo.DebugOut("WebPage.GetHeadContent    title=" + pageTitle);

                    string titleMeta = mg.Groups[0].Value.Trim();
                    head = head.Replace(titleMeta, "");
                }

                // Every keywords meta is read and its content joined with single spaces, e.g.
                // contents "a" and "b" give "a b".
                MatchCollection mgs = kwRg.Matches(head);
                if (mgs != null && mgs.Count > 0)
                {
                    foreach (Match mg1 in mgs)
                    {
                        string kwmeta = mg1.Groups[0].Value.Trim();
                        Todo.DebugOut("WebPage.GetHeadContent    kwMeta=" + kwmeta);
                        // Each meta tag is removed from head once read, so the remaining head
                        // holds only what is merged verbatim.
                        keywords = keywords + _GetMetaCont(kwmeta) + " ";
                        Todo.DebugOut("WebPage.GetHeadContent    keywords=" + keywords);

                        head = head.Replace(kwmeta, "");
                    }
                    keywords = keywords.TrimEnd();
                }
                
                mgs = descRg.Matches(head);
                if (mgs != null && mgs.Count > 0)
                {
                    foreach (Match mg1 in mgs)
                    {
                        string descmeta = mg1.Groups[0].Value.Trim();
                        Todo.DebugOut("WebPage.GetHeadContent    descMeta=" + descmeta);
                        // Descriptions are joined with three spaces; TrimEnd below drops the
                        // trailing ones.
                        description = description + _GetMetaCont(descmeta) + "   ";
                        Todo.DebugOut("WebPage.GetHeadContent    descript=" + description);

                        head = head.Replace(descmeta, "");
                    }
                    description = description.TrimEnd();
                }

                //依次提取Info->JS,CSS
                StringBuilder sb = new StringBuilder(128);
                // Script links are appended before style links, each as "js*url|".
                MatchCollection mjss = jsRg.Matches(head);
                if (mjss != null && mjss.Count > 0)
                {
                    foreach (Match mjs1 in mjss)
                    {
                        string jsTxt = mjs1.Groups[0].Value.Trim();
                        // Group 2 is the double-quoted URL; group 3 is tried when it is empty.
                        string jsUrl = mjs1.Groups[2].Value.Trim();
                        if (jsUrl == "") jsUrl = mjs1.Groups[3].Value.Trim();
                        //srcPath相对于TemplatePagePath,必须转为网站相对路径
                        if (jsUrl != "")
                        {
                            // The URL is rewritten relative to the new page's virtual path into a
                            // site path.
                            jsUrl = MappingPath.ToSiteVirPath(jsUrl, pageVirPath);
                            sb.Append("js*" + jsUrl + "|");
                        }

                        // The tag leaves head even when no URL was taken from it.
                        head = head.Replace(jsTxt, "");
                    }
                }

                // Style links are handled like scripts, each appended as "css*url|".
                MatchCollection mcss = cssRg.Matches(head);
                if (mcss != null && mcss.Count > 0)
                {
                    foreach (Match mcs1 in mcss)
                    {
                        string cssTxt = mcs1.Groups[0].Value.Trim();
                        string cssUrl = mcs1.Groups[2].Value.Trim();
                        if (cssUrl == "") cssUrl = mcs1.Groups[3].Value.Trim();
                        //srcPath相对于TemplatePagePath,必须转为网站相对路径
                        if (cssUrl != "")
                        {
                            cssUrl = MappingPath.ToSiteVirPath(cssUrl, pageVirPath);
                            sb.Append("css*" + cssUrl + "|");
                        }
                        head = head.Replace(cssTxt, "");
                    }
                }
                //整理出用户对象链接语句
                userFilesText = sb.ToString();                
                //最终的元素CSS，JS
                userFilesText = "css*~/css/common.css|js*~/js/common.js|" + userFilesText;
                // The fixed prefix always ends in "|", so there is always a trailing separator to
                // drop, e.g. one script "~/x.js" gives
                // "css*~/css/common.css|js*~/js/common.js|js*~/x.js".
                userFilesText = userFilesText.Substring(0, userFilesText.Length - 1);

                //将上述整理的元素加入meta集合                
                nvCol = new NameValueCollection();
                // Held until _CreatePdf passes the values to the PdfAccess and clears nvCol.
                nvCol["title"] = pageTitle;
                nvCol["keywords"] = keywords;
                nvCol["description"] = description;
                //处理EndText HTML头 header
                EndText = EndText.Replace("<head>", h1);
                EndText = EndText.Replace("<body>", h2);             
                

                //将head其余内容合并到DefaultEnd文件上
                EndText = EndText.Replace("<!--HtmlHeadBegin--><!--HtmlHeadEnd-->", head.Trim());
                //将文件body体和end文件中的BODY体连接起
                EndText = EndText.Replace("<!--HtmlBodyBegin--><!--HtmlBodyEnd-->", body);
                
                //保存页面文件
                FileDo.SaveByGB(pageFullPath, EndText); 
                // The page file is written before the definition file exists.
                return true;
            }
            catch (Exception ex)
            {
                // Every exception, InnerAppExp included, is wrapped into a new InnerAppExp here.
                throw new InnerAppExp("合并页面异常 原因：" + ex.Message, -1);
            }
        }
        
        /// <summary>
        /// Returns the content attribute's value, double-quoted group first, then single-quoted,
        /// e.g. content='news, sport' gives "news, sport"; "" when there is no content attribute.
        /// </summary>
        private string _GetMetaCont(string metaText)
        {
            Match m = contRg.Match(metaText);
            if (!m.Success) return "";
            string tmp = m.Groups[2].Value.Trim();
            if (tmp != "") return tmp;
            tmp = m.Groups[3].Value.Trim();
            return tmp;
        }

        //为生成的页面创建定义文件
        private bool _CreatePdf(string templateFile, string pagePath, string opType, string userFilesText)
        {            
            string saveAs = "";
            // An empty template path fails before any file is copied.
            if (templateFile == "") return false;            
            try
            {
                //==================进行文件复制==================
                //得到定义文件创建位置
                string pdFullName = _ownerMgr.GetFullPath(pagePath + ".define");
                string fPath = pdFullName.Substring(0, pdFullName.LastIndexOf("\\"));
                string fName = pdFullName.Substring(pdFullName.LastIndexOf("\\") + 1);

                // The definition starts as a copy of the shared template definition file.
                FileDo.CopyEx(PDFTemplateFile, pdFullName);
                //==================进行文件复制完成==================



                //==================读取模板页面，得到模板中使用的partcase的引用==================
                //得到模板中使用的部件块操作
                ArrayList alParts = _FindPartCase(templateFile);
                // One entry per partcase div found in the source HTML.
                Todo.DebugOut("[._CreatePdf] 页面共有" + alParts.Count + "个 Panel");
                //得到SaveAs，默认由模板名和扩展名组成
                if (opType.ToLower().Equals("convert"))
                    saveAs = "_Convert";
                else
                    saveAs = FileDo.GetMainName(pagePath) + ".html";
                // Built on the new definition file; from here this object's page-data and control
                // calls go to it.
                _pdfAccess = new PdfAccess(pdFullName, this);
                if (nvCol != null)
                {
                    // The metadata from _MergeHtml is applied once, then cleared so a later call
                    // does not apply it again.
                    _pdfAccess.SetPageDataCol(nvCol);
                    nvCol = null;
                }
                //==================得到模板中使用的partcase的引用完成==================
                //设置内容块
                if (!_pdfAccess.SetPartCase(alParts, saveAs)) return false;
                //设置用户对象连接
                _pdfAccess.SetUserFiles(userFilesText);
                //注册该页面
                _pdfVirPath = _ownerMgr.GetVirtualPath(pagePath);
                _pdfFullPath = pdFullName;
                return true;
            }
            catch (InnerAppExp ex)
            {
                throw ex;
            }
            catch(Exception ex)
            {
                // Other errors are wrapped with an empty source name and code -1.
                throw new InnerAppExp("","创建pdf文件时发生错误："+ex.Message,-1);
            }
        }

        //找出模板文件中使用的部件引用
        private ArrayList _FindPartCase(string template)
        {
            // An empty template gives an empty list.
            ArrayList result = new ArrayList();

            string resultText = FileDo.LoadByGB(template);
            if (resultText == "") return result;
            //找面板块partcase
            Regex r = new Regex(@"<div\s+id=""(partcase_?[0-9]+)""", RegexOptions.IgnoreCase);
            
            // Only div tags whose first attribute is a double-quoted id of "partcase", an optional
            // "_", and digits match: <div id="partcase_2" class="x"> gives "partcase_2", but <div
            // class="x" id="partcase2"> does not match.
            foreach (Match m in r.Matches(resultText))
            {
                if (!m.Success) continue;
                string tmp = m.Groups[1].Value;                
                //将部件块引用放入表面块中待用
                result.Add(tmp);                
            }
            return result;
        }

        //添加部件
        public string AppendCtrl(string partName, string panelId, int index)
        {
            try
            {
                Todo.DebugOut("WebPage.AppendCtrl Start partName: " + partName + "   panelId: " + panelId + "   index: " + index);
                // The control is first registered in the definition file. Its files are copied
                // only when that gives a new id, and a failed copy removes it again and returns "".
                string newId = _pdfAccess.AppendCtrl(partName, panelId, index);
                // "" means the definition file rejected the control; no files are copied then.
                if (newId == "") return "";
                // The type folder is created before copying so the per-file copies have a target.
                string subPath = InSitePartsPath + partName;
                FolderDo.SureExists(InSitePartsPath);
                FolderDo.SureExists(subPath);
                if (!_CopyCtrlFiles(partName, newId))
                {
                    // Removing the control again keeps the definition file from naming a control
                    // whose files are missing.
                    _pdfAccess.RemoveCtrl(panelId, newId, InSitePartsPath);
                    return "";
                }
                return newId;
            }
            catch (InnerAppExp ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new InnerAppExp("WebPage.AppendCtrl", ex, -1);
            }
        }

        //从部件列表拷文件到本站点部件所在目录
        private bool _CopyCtrlFiles(string partName, string ctrlId)
        {
            // The part's file list is read by part name; no table or no rows fails the whole
            // append.
            DataTable dt = PrfTbdfAccess.ReadFileTable(partName);
            if (dt == null || dt.Rows.Count < 1)
            {
                Todo.DebugOut("读取部件'" + partName + "'的文件列表出错");
                return false;
            }
            foreach (DataRow dr in dt.Rows)
            {
                // "value" is the file's path inside the part's folder in the factory parts path;
                // "type" decides where it goes.
                string fileVirPath = DataDo.Get("value", dr);
                string fileType = DataDo.Get("type", dr).ToLower();
                FileInfo fi=null;
                try
                {
                    // Rows whose path is invalid or whose file is missing are skipped, not treated
                    // as errors.
                    fi = new FileInfo(FactoryPartsPath + partName + "\\" + fileVirPath);
                    if (!fi.Exists) continue;
                }
                catch (Exception)
                {
                    continue;
                }
                string sFileName = fi.FullName;
                string subPath;
                string newFileName = fi.Name;
                // The directory part of the listed path, e.g. "img\logo.png" gives "img\", keeps
                // the part's folder layout in the site.
                string subDir = fileVirPath.Replace(newFileName, "");
                switch (fileType)
                {
                    // The main page is renamed to the control id, so each control instance has its
                    // own .ascx named as in the definition file.
                    case "mainpage":
                        subPath = InSitePartsPath + partName + "\\" + subDir;
                        newFileName = ctrlId + ".ascx";
                        break;
                    case "ajaxscript":
                    case "maincode":
                    case "picture":
                    case "ajaxpage":
                        subPath = InSitePartsPath + partName + "\\" + subDir;
                        break;
                    case "previewpic":
                        continue;
                    // Libraries go to the site's bin folder under their own name.
                    case "mainlib":
                        subPath = InSiteBinPath;
                        break;
                    default:
                        continue;
                }
                // Existing files are kept, so files shared by several instances of a part are
                // copied once.
                if (!FileDo.IsExists(subPath + newFileName))
                {
                    FileDo.Copy(sFileName, subPath, newFileName);
                }
            }
            // Once the list has rows the result is true; skipped rows and individual copy results
            // do not change it.
            return true;
        }

        //删除部件
        public bool RemoveCtrl(string ctrlId, string pagePath)
        {
            try
            {
                // Arguments are passed to PdfAccess with the page path first, then the control id.
                return _pdfAccess.RemoveCtrl(pagePath, ctrlId, InSitePartsPath);
            }
            catch (InnerAppExp ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new InnerAppExp("", "删除部件失败,原因:" + ex.Message, -1);
            }
        }

        //转移部件
        public bool MoveCtrl(string ctrlId, string panelId, int index)
        {
            try
            {
                // A negative index is rejected before the definition file is touched.
                if (index > -1 && _pdfAccess.MoveCtrl(ctrlId, panelId, index)) return true;
                return false;
            }
            catch (InnerAppExp ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new InnerAppExp("", "移动部件位置时失败,原因:" + ex.Message, -1);
            }
        }

        //部件尺寸调整
        public bool ResizeCtrl(string ctrlId, int width, int height)
        {
            // The new size is written through PdfAccess.
            return _pdfAccess.ResizeCtrl(ctrlId, width, height);
        }

        //浮动部件到指定位置
        public bool StartFloatCtrl(string ctrlId, int posX, int posY, string width, string height)
        {
            // Width and height are strings here, so any units chosen by the caller pass through to
            // PdfAccess unchanged.
            return _pdfAccess.StartFloat(ctrlId, posX, posY, width, height);
        }
        //取消浮动
        public bool EndFloatCtrl(string ctrlId)
        {
            return _pdfAccess.EndFloat(ctrlId);
        }
        //移动浮动的位置
        public bool MoveFloatCtrl(string ctrlId, int posX, int posY)
        {
            // Only the position changes; the floating size stays as set by StartFloatCtrl.
            return _pdfAccess.MoveFloat(ctrlId, posX, posY);            
        }

        //布局
        public bool SetCaseHeight(string panelId, string height)
        {
            // The panel height is a string so it passes through to PdfAccess unchanged.
            return _pdfAccess.SetCaseHeight(panelId, height);
        }
        public bool FreshAllCtrlStyle()
        {
            // Also run by Clone and Move after rebuilding the PdfAccess.
            return _pdfAccess.FreshAllCtrlStyle();
        }

        //页面数据操作
        public string GetPageData(string dataName)
        {
            return _pdfAccess.GetPageData(dataName);
        }
        public bool SetPageData(string dataName, string value)
        {
            // The head cache is cleared only after a successful write, so the next head render
            // uses the new value.
            bool done=_pdfAccess.SetPageData(dataName, value);
            if (done)
            {
                _pdfAccess.ClearHeadCache();
            }
            return done;
        }
        public NameValueCollection GetPageDataCol()
        {
            return _pdfAccess.GetPageDataCol();
        }
        public bool SetPageDataCol(NameValueCollection datas)
        {
            // Clears the cache after a successful write, as SetPageData does.
            bool done=_pdfAccess.SetPageDataCol(datas);
            if (done)
            {
                _pdfAccess.ClearHeadCache();                
            }
            return done;
        }
        
    }
}
