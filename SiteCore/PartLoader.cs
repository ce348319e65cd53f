/*
 * Builds the markup around one page part. It reads a ctrl definition node, loads the part's user
 * control from the parts folder and wraps it in a one-cell table whose id is 'P' plus the part id.
 * The constructor only records the page path, page and edit mode. Load then fills per-part fields
 * (_CtrlNode, _PartId, _PartShowId, _PartName) that InsertTemplate, ProcessCssText and
 * ConvertCssUrl read, so one instance handles parts one after another. InsertTemplate builds a
 * front literal with optional Ajax helper scripts, a style block scoped to the table id and border
 * HTML, plus a behind literal, and these are placed around the control.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Specialized;

using System.Text;
using System.Text.RegularExpressions;

using ElviBex;

namespace SiteCore
{
    /// <summary>
    /// 部件载入器
    /// </summary>
    public class PartLoader : GenericBaseClass
    {


        #region Private Properties
        /// <summary>
        /// Captures 'selector{declarations}' pairs: group 1 is everything before a '{' and group 2
        /// everything up to the next '}', so rules must be flat.
        /// </summary>
        private static Regex ruleRg = new Regex(@"([^\{]+)\{([^\}]*)\}\s*", RegexOptions.Compiled);
        // 因为部件会包含很多类似的图片路径，所以在内存中保留Regex正则解析，以便在页面请求活动期内一直可以使用。
        private static Regex urlRg = new Regex(@"(url\(([^)]*)\))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        #endregion


        #region [Property private] _PageVirPath
        private string _PageVirPath = "";
        #endregion


        #region [Property private] _Page
        private Page _Page = null;
        #endregion

        #region [Property private] _IsEditMode
        private bool _IsEditMode = false;
        #endregion


        #region [Property private] _CtrlNode
        private XmlDomNode _CtrlNode = null;
        #endregion


        #region [Property private] _Panel
        private Control _Panel = null;
        #endregion


        #region [Property private] _Id
        private string _PartId = "";
        #endregion

        #region [Property private] _ShowId
        /// <summary>
        /// Element id of the wrapping table and prefix of every scoped CSS selector.
        /// </summary>
        private string _PartShowId = "";
        #endregion


        #region [Property private] _Name
        private string _PartName = "";
        #endregion

        #region [Property private] _Title
        private string _PartTitle = "";
        #endregion

        #region [Property private] _Type
        private string _PartType = "";
        #endregion


        ///<summary>
        ///构造函数
        ///</summary>
        ///<param name="pageVirPath">对应内容页面的虚拟路径，后续会以此判断是否对页面的特殊片段进行处理。</param>
        ///<param name="page">传入控件加载的页面，以便加载UC控件</param>
        ///<param name="isEditMode">判断当前是否处于编辑状态下</param>
        public PartLoader(string pageVirPath, Page page, bool isEditMode)
        {
            // Only a non-empty path together with a page makes the loader ready; otherwise every
            // Load call returns at once.
            if ( pageVirPath != "" && page != null )
            {
                _PageVirPath = pageVirPath;
                FileDo.RegularPath(ref _PageVirPath, false);

                _Page = page;
                _IsEditMode = isEditMode;

                _isReady = true;
            }

        }
        ///<summary>
        ///加载部件
        ///</summary>
        /// <param name="ctrlNd">部件的控件定义节点</param>
        /// <param name="panel">期待加载部件的外层面板对象</param>
        /// <param name="isFloat">项目参数中是否具有浮动痕迹，主要用于提供给后续逻辑，确认部件底部位置。</param>
        public void Load(XmlDomNode ctrlNd, HtmlControl panel, out int bottom, out bool isFloat)
        {
            bottom = 0;
            isFloat = false;

            // Outputs are set first so early returns still give bottom 0 and isFloat false.
            if ( !_isReady || ctrlNd == null || panel == null )
                return;

            try
            {
                _CtrlNode = ctrlNd;
                _Panel = panel;

                // A node without an id produces no part.
                _PartId = _CtrlNode.GetAttr("id");
                if ( _PartId == "" )
                    return;

                _PartShowId = "P" + _PartId;

                _PartName = _CtrlNode.GetAttr("name");

                _PartTitle = _CtrlNode.GetAttr("title");
                // The title falls back to the name.
                if ( _PartTitle == "" )
                    _PartTitle = _PartName;

                XmlDomNode xdnParames = _CtrlNode.GetNode("parames");
                if (xdnParames != null)
                {
                    NameValueCollection nvc = xdnParames.ReadCollection("parame", "name", "value");
                    if (nvc != null)
                    {
                        // Example: parameters isFloat true, posY 120 and realHeight 80 give bottom
                        // 200; a zero or missing height leaves bottom at 0.
                        isFloat = Todo.GetBool("isFloat", nvc);
                        if (isFloat)
                        {
                            int realHeight = 0;
                            int posY = Todo.GetInt("posY", nvc);
                            if (realHeight <= 0)
                                realHeight = Todo.GetInt("realHeight", nvc);
                            if (realHeight > 0)
                            {
                                bottom = posY + realHeight;
                            }
                        }
                    }
                }

                _PartType = "AspUcPart";

                Todo.DebugOut("PartLoader.Load 部件 partId=" + _PartId + "  partShowId=" + _PartShowId + "  partName=" + _PartName);

                // Reset for each part so ConvertCssUrl, which passes it by ref, starts fresh for
                // this part's styles.
                partRelPath = "";
                Control part = null;
                //1.加载控件
                try
                {
                    // Example: name news and id 12 load ~\~parts\news\12.ascx; on failure the
                    // error is logged and nothing is added to the panel.
                    part = _Page.LoadControl("~\\~parts\\" + _PartName + @"\" + _PartId + ".ascx");
                }
                catch (Exception ex)
                {
                    Todo.DebugOut("PartLoader.Load 加载部件出现异常：" + ex.Message);
                    return;
                }

                // Keeps the control's ID equal to the ctrl node's id attribute, the key
                // ContentAccess looks up by a control's ID.
                part.ID = _PartId;

                Todo.DebugOut("PartLoader.Load 已加载部件 _PartId=" + _PartId);

                //2.创建部件站点表格
                Literal ltrFront = new Literal();
                Literal ltrBehind = new Literal();
                bool hasBorder;
                // The front literal receives scripts, style and border start, and the behind
                // literal the border end.
                InsertTemplate(ltrFront, ltrBehind, out hasBorder);

                HtmlTable htmlTable = new HtmlTable();
                htmlTable.ID = _PartShowId;
                htmlTable.CellPadding = 0;
                htmlTable.CellSpacing = 0;
                // In edit mode the table carries the part's metadata as attributes on the rendered
                // element.
                if ( _IsEditMode )
                {
                    htmlTable.Attributes.Add("partId", _PartId);
                    htmlTable.Attributes.Add("partName", _PartName);
                    htmlTable.Attributes.Add("partTitle", _PartTitle);
                    htmlTable.Attributes.Add("partType", _PartType);
                    htmlTable.Attributes.Add("partFloat", isFloat.ToString());
                }

                HtmlTableRow htmlTr = new HtmlTableRow();
                htmlTable.Controls.Add(htmlTr);

                HtmlTableCell htmlTd = new HtmlTableCell();
                htmlTr.Controls.Add(htmlTd);

                HtmlGenericControl htmlDiv = new HtmlGenericControl("div");
                htmlTd.Controls.Add(htmlDiv);

                // Order inside the div: front markup, then the part, then behind markup.
                htmlDiv.Controls.Add(ltrFront);

                htmlDiv.Controls.Add(part);

                htmlDiv.Controls.Add(ltrBehind);

                _Panel.Controls.Add(htmlTable);
            }
            catch (Exception ex)
            {
                Todo.DebugOut("PartLoader.Load  未知异常：" + ex.Message);
            }
        }

        /// <summary>
        /// Each style child is read from its first CDATA section; missing children leave their text
        /// empty.
        /// </summary>
        private void InsertTemplate(Literal ltrFront, Literal ltrBehind, out bool hasBorder)
        {
            hasBorder = false;

            ltrFront.Text = "";
            ltrBehind.Text = "";

            string partCss = "";   //部件自身样式外观
            string borderCss = "";   //部件周围的边框样式
            string frontHtml = "";  //部件前修饰
            string behindHtml = "";  // 部件后修饰
            string partBoxStyle = ""; //特意加入的外壳，不在style部分，就是想让其具有更高的优先级，对实际部件样式加以修正。
            XmlDomNode xdnStyle = _CtrlNode.GetNode("style");
            if (xdnStyle != null)
            {
                XmlDomNode xdnPartCss = xdnStyle.GetNode("partCss");
                if (xdnPartCss != null)
                    partCss = xdnPartCss.GetFirstCData();

                XmlDomNode xdnBorderCss = xdnStyle.GetNode("borderCss");
                if (xdnBorderCss != null)
                    borderCss = xdnBorderCss.GetFirstCData();

                XmlDomNode xdnFrontHtml = xdnStyle.GetNode("frontHtml");
                if (xdnFrontHtml != null)
                    frontHtml = xdnFrontHtml.GetFirstCData();

                XmlDomNode xdnBehindHtml = xdnStyle.GetNode("behindHtml");
                if (xdnBehindHtml != null)
                    behindHtml = xdnBehindHtml.GetFirstCData();

                XmlDomNode xdnPartBoxStyle = xdnStyle.GetNode("partBoxStyle");
                if (xdnPartBoxStyle != null)
                    partBoxStyle = xdnPartBoxStyle.GetFirstCData();
            }


            // With hasAjax, the front literal starts with a script defining $ as a lookup of
            // element ids prefixed by the part id and an underscore, e.g. $('btn') finds '12_btn',
            // and $url to replace '$/' with the part's virtual folder.
            bool hasAjax = Todo.ToBool(_CtrlNode.GetAttr("hasAjax"));
            if (hasAjax)
            {
                StringBuilder sbsf = new StringBuilder(128);
                string strVirPath = "";
                // A local partRelPath, separate from the field of the same name, serves only these
                // script paths.
                string partRelPath = "";

                sbsf.AppendLine(@"<script type=""text/javascript"">");
                sbsf.AppendLine(@"$=function(n){return document.getElementById('" + _PartId + @"_'+n)}");
                CommonCore.MappingPath.ByPartVirPath(out strVirPath, "$/", _PageVirPath, _PartName, ref partRelPath);
                sbsf.AppendLine(@"$url=function(p){return p.replace( '$/', '" + strVirPath + @"' );}");
                sbsf.AppendLine(@"</script>");

                // Each AjaxScript file marked runtimeRef adds a script tag whose src is its value
                // mapped under the part's folder; empty values are skipped.
                System.Xml.XmlNodeList xl = _CtrlNode.GetNodes("files/file[@type='AjaxScript' and @runtimeRef='true']");
                Todo.DebugOut("xl.Count: " + xl.Count);
                if (xl != null && xl.Count > 0)
                {
                    foreach (System.Xml.XmlNode xn in xl)
                    {
                        string runtimeSrc = XmlDom.GetAttr("value", xn);
                        if (runtimeSrc == "")
                            continue;

                        CommonCore.MappingPath.ByPartVirPath(out strVirPath, "$/" + runtimeSrc, _PageVirPath, _PartName, ref partRelPath);
                        sbsf.AppendLine(@"<script type=""text/javascript"" src='" + strVirPath + @"'></script>");
                    }
                }

                ltrFront.Text = sbsf.ToString();
            }

            // Border markup is used only when both front and behind HTML are given; then the
            // border CSS is placed before the part CSS in one rule set.
            if (frontHtml != "" && behindHtml != "")
            {
                hasBorder = true;
                partCss = borderCss + partCss;
            }

            // The style block follows any scripts already in the front literal.
            ltrFront.Text += ProcessCssText(partCss, partBoxStyle);   // partCss 移作他用，不是属于分界专有。

            if (hasBorder)
            {
                ltrFront.Text += frontHtml;
                ltrBehind.Text += behindHtml;
            }
        }

        private string ProcessCssText(string cssText, string partBoxStyle)
        {
            MatchCollection ruleMs = ruleRg.Matches(cssText);

            Todo.DebugOut("PartLoader.ProcessCssText Start Rules Match!");

            // Returns nothing only when there are no rules and no box style.
            if ( (ruleMs == null || ruleMs.Count < 1) && partBoxStyle == "" )
                return "";

            StringBuilder sbsf = new StringBuilder();
            sbsf.AppendLine(@"<style type=""text/css"" media=""screen"">");

            Todo.DebugOut("PartLoader.ProcessCssText   ruleMs.Count=" + ruleMs.Count);
            if (partBoxStyle != "")
            {
                // The box style is written first, as a rule on the table id itself.
                sbsf.AppendLine("#" + _PartShowId + " {" + partBoxStyle + "}");
            }

            foreach (Match ruleM in ruleMs)
            {
                if (!ruleM.Success)
                    continue;

                // Each comma-separated selector later gets the table id in front: 'a, .t b' for
                // part 12 becomes '#P12 a,#P12 .t b'.
                string selectorStr = ruleM.Groups[1].Value.Trim();
                string declareStr = ruleM.Groups[2].Value.Trim();

                if (declareStr == "")
                    continue;

                // Only the first url(...) in a declaration is converted, but Replace changes every
                // identical copy of that text.
                Match cssUrl = urlRg.Match(declareStr);  // 在一个css声明中一次只有一个url($/image/bg.gif)样式方式

                if ( cssUrl.Success )
                {
                    string tmpUrl = cssUrl.Groups[1].Value; // url($/image/bg.gif)
                    string orgUrl = cssUrl.Groups[2].Value; //$/image/bg.gif
                    
                    // The converted path is wrapped in single quotes, e.g. url($/image/bg.gif)
                    // becomes url('mapped path').
                    string toUrl = ConvertCssUrl( orgUrl );
                    toUrl = @"url('" + toUrl + "')";

                    declareStr = declareStr.Replace(tmpUrl, toUrl);
                }

                // 逗号分开的每个选择器都加上部件 id
                sbsf.AppendLine("#" + _PartShowId + " " + Regex.Replace(selectorStr, @"\s*,\s*", ",#" + _PartShowId + " ") + "{" + declareStr + "}");
            }

            sbsf.AppendLine("</style>");

            return sbsf.ToString();
        }

        /// <summary>
        /// Per-loader values handed by ref to MappingPath; siteRelPath is kept across parts, while
        /// Load resets partRelPath.
        /// </summary>
        private string siteRelPath = "";
        private string partRelPath = "";
        private string ConvertCssUrl(string srcUrl)
        {
            // Empty input yields empty text, which ends up as url('').
            srcUrl = srcUrl.Trim();
            if(srcUrl=="")
                return "";

            Todo.DebugOut("PartLoader.ConvertCssUrl start   srcUrl=" + srcUrl);

            string result = "";
            // After normalizing, a site-wide path is tried first, then a path relative to the
            // part's folder; if neither mapper accepts it, the normalized input is returned
            // unchanged.
            FileDo.RegularPath(ref srcUrl, false);

            // 1. 检测是否为全站资源路径
            if (CommonCore.MappingPath.BySiteVirPath(out result, srcUrl, _PageVirPath, ref siteRelPath))
            {
                return result;
            }

            // 2. 检测是否为部件相对路径
            if(CommonCore.MappingPath.ByPartVirPath( out result, srcUrl, _PageVirPath, _PartName, ref partRelPath ) )
            {
                return result;
            }

            Todo.DebugOut("PartLoader.ConvertCssUrl end   srcUrl=" + srcUrl);
            
            return srcUrl;
        }
    };
}
