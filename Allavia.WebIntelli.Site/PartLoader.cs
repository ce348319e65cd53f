/*
 * Places one page part into a page: from a control node of the page definition, it loads the
 * part's user control from the part folder named by the node's name, using the node's id as the
 * .ascx file name. The control is wrapped in a one-cell table whose ID is "P" plus the part ID,
 * between generated script, a scoped style block and optional border HTML. Load stores the node,
 * panel and part identity in fields; InsertTemplate, ProcessCssText and ConvertCssUrl then read
 * these fields, so they depend on Load having set them. partRelPath and siteRelPath are handed by
 * ref to the path-mapping calls.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Allavia.Quick;
using Allavia.WebIntelli.Common;

namespace Allavia.WebIntelli.Site
{
    /// <summary>
    /// PartLoader
    /// 加载器
    /// </summary>
    public class PartLoader : GenericBaseClass
    {
        /// <summary>
        /// 产生器   因在此处无法正确获取web请求根目录，获取当前加载页的虚拟相对“~/”路径
        /// </summary>
        public PartLoader(string pageVirPath, Page page, bool isEditMode)
        {
            // With an empty path or no page, the loader stays not ready and Load does nothing.
            if (pageVirPath != "" && page != null)
            {
                _PageVirPath = pageVirPath;
                FileDo.RegularPath(ref _PageVirPath, false);
                _Page = page;
                _IsEditMode = isEditMode;

                _isReady = true;
            }
        }

        #region "相关成员"

        //当前页虚拟相对路径
        private string _PageVirPath = "";

        //加载器使用的前端页
        private Page _Page = null;

        //是否为编辑模式   
        //编辑模式需要添加部件标识
        private bool _IsEditMode = false;

        // 部件的XML结点
        private XmlElem _CtrlNode = null;

        // 部件要加载到的容器
        private Control _Panel = null;

        // 部件Id
        private string _PartId = "";

        // 部件Id前辍-显示用容器ID
        private string _PartShowId = "";

        // 部件名称
        private string _PartName = "";

        // 部件标题
        private string _PartTitle = "";

        // 部件类型    标记用
        private string _PartType = "";

        // 部件路径
        private string partRelPath = "";

        // 站点路径
        private string siteRelPath = "";

        #endregion

        #region "动态加载部件"

        /// <summary>
        /// 动态加载部件
        /// </summary>
        public void Load(XmlElem ctrlNd, HtmlControl panel, out int bottom, out bool isFloat)
        {
            // The outputs are set first so callers get 0 and false on any early return or
            // exception.
            bottom = 0;
            isFloat = false;

            if (!_isReady || ctrlNd == null || panel == null)
                return;

            try
            {
                // 设置控件节点、加载面板、部件ID、部件名称
                _CtrlNode = ctrlNd;
                _Panel = panel;
                _PartId = _CtrlNode["id"];
                // A node without an id is skipped; nothing is added to the panel.
                if (_PartId == "") return;
                // The display ID is used both as the wrapper table ID and as the CSS scope prefix
                // in ProcessCssText.
                _PartShowId = "P" + _PartId;
                _PartName = _CtrlNode["name"];
                _PartTitle = _CtrlNode["title"];
                if (_PartTitle == "")
                    _PartTitle = _PartName;

                XmlElem parames = _CtrlNode.GetElem("parames");
                if (parames != null)
                {
                    NameValueCollection nv = parames.ReadChildNodesCol("parame", "name", "value");
                    if (nv != null)
                    {
                        // A floating part reports its bottom edge as posY + realHeight, e.g. posY
                        // 120 and realHeight 80 give 200. Because height starts at 0, it is always
                        // taken from realHeight, and bottom stays 0 when that is not positive.
                        isFloat = DataDo.GetBool("isFloat", nv);
                        if (isFloat)
                        {
                            int height = 0;
                            int top = DataDo.GetInt("posY", nv);
                            if (height <= 0)
                                height = DataDo.GetInt("realHeight", nv);
                            if (height > 0)
                                bottom = top + height;
                        }
                    }
                }

                // 初始化 部件类型
                _PartType = "AspUcPart";

                // 调试：记录部件加载
                Todo.DebugOut("PartLoader.Load 部件 partId=" + _PartId + "  partShowId=" + _PartShowId + "  partName=" + _PartName);

                #region "加载部件"
                // Cleared for each part, because ConvertCssUrl passes it by ref to part-relative
                // path mapping.
                partRelPath = "";
                Control ctrl = null;
                try
                {
                    // If loading the .ascx fails, the error is logged and the method returns
                    // before anything is added to the panel.
                    ctrl = _Page.LoadControl("~\\~parts\\" + _PartName + "\\" + _PartId + ".ascx");
                }
                catch (Exception ex)
                {
                    Todo.DebugOut("PartLoader.Load 加载部件出现异常：" + ex.Message);
                    return;
                }

                // 调试：记录部件加载完毕
                ctrl.ID = _PartId;
                Todo.DebugOut("PartLoader.Load 已加载部件 _PartId=" + _PartId);
                #endregion

                // 创建相关部件相关的样式于标记
                Literal frontCtrl = new Literal();
                Literal behindCtrl = new Literal();

                // 解析样式与边框
                bool hasBorder = false;
                // Must run after _CtrlNode and _PartShowId are set, since the template and CSS
                // scoping read them.
                InsertTemplate(frontCtrl, behindCtrl, out hasBorder);

                // 创建显示用容器
                HtmlTable table = new HtmlTable();
                // This ID is what the "#P<id>" selectors produced by ProcessCssText target.
                table.ID = _PartShowId;
                table.CellPadding = 0;
                table.CellSpacing = 0;
                if (_IsEditMode)
                {
                    // Only in edit mode does the wrapper carry the part's identity, title, type
                    // and float flag as HTML attributes.
                    table.Attributes.Add("partId", _PartId);
                    table.Attributes.Add("partName", _PartName);
                    table.Attributes.Add("partTitle", _PartTitle);
                    table.Attributes.Add("partType", _PartType);
                    table.Attributes.Add("partFloat", isFloat.ToString());
                }

                // 创建 table>tr
                HtmlTableRow tr = new HtmlTableRow();
                table.Controls.Add(tr);

                // 创建 table>tr>td
                HtmlTableCell td = new HtmlTableCell();
                tr.Controls.Add(td);

                // 创建 table>tr>td>dllDiv 动态链接库存在相关的区域
                HtmlGenericControl dllDiv = new HtmlGenericControl("div");
                // The header literal, the part control and the footer literal are added in that
                // order, so the border markup encloses the part's output.
                td.Controls.Add(dllDiv);

                // 插入样式、部件框头部的网页标记
                dllDiv.Controls.Add(frontCtrl);
                // 插入部件控件
                dllDiv.Controls.Add(ctrl);
                // 插入部件框尾部的网页标记
                dllDiv.Controls.Add(behindCtrl);

                // 加载完毕
                _Panel.Controls.Add(table);
            }
            catch (Exception ex)
            {
                // Any other failure is logged, and the panel is left without this part if it fails
                // before the final Add.
                Todo.DebugOut("PartLoader.Load  未知异常：" + ex.Message);
            }
        }

        #endregion

        #region "插入HTML模板相关的边框头部与尾部的网页标记"

        //部件单元(Part Unit)的正则表达式选择器(Reguler Expresion Selector)
        private static Regex ruleRg = new Regex(@"([^\{]+)\{([^\}]*)\}\s*",
            RegexOptions.Compiled);

        //CSS Url的正则表达式选择器 
        private static Regex urlRg = new Regex(@"(url\(([^)]*)\))",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// 插入样式、部件框头部的网页标记
        /// </summary>
        private void InsertTemplate(Literal ltrFront, Literal ltrBehind, out bool hasBorder)
        {
            // Both literals start empty, so only what this method builds below is emitted.
            ltrFront.Text = "";
            ltrBehind.Text = "";

            string srcUrl = null;
            hasBorder = false;

            //========
            string partCss = "";
            string borderCss = "";
            string frontHtml = "";
            string behindHtml = "";
            string partBoxStyle = "";

            // 获取 部件CSS
            XmlElem styleElem = _CtrlNode.GetElem("style");
            // Each style child contributes its first CDATA section; a missing child leaves that
            // piece empty.
            if (styleElem != null)
            {
                XmlElem partCssElem = styleElem.GetElem("partCss");
                if (partCssElem != null)
                    partCss = partCssElem.FirstCData;

                XmlElem borderCssElem = styleElem.GetElem("borderCss");
                if (borderCssElem != null)
                    borderCss = borderCssElem.FirstCData;

                XmlElem frontHtmlElem = styleElem.GetElem("frontHtml");
                if (frontHtmlElem != null)
                    frontHtml = frontHtmlElem.FirstCData;

                XmlElem behindHtmlElem = styleElem.GetElem("behindHtml");
                if (behindHtmlElem != null)
                    behindHtml = behindHtmlElem.FirstCData;

                XmlElem partBoxStyleElem = styleElem.GetElem("partBoxStyle");
                if (partBoxStyleElem != null)
                    partBoxStyle = partBoxStyleElem.FirstCData;
            }

            // 处理相关的脚本
            bool hasAjax = Todo.ToBool(_CtrlNode["hasAjax"]);
            // With hasAjax, a script defines $ as a lookup of elements whose IDs start with the
            // part ID and "_", e.g. $('btn') in part p1 finds "p1_btn". It also defines $url,
            // which replaces "$/" with the part's output path.
            if(hasAjax)
            {
                #region "有相关的脚本"
                StringBuilder scripts=new StringBuilder(128);
                string pathFlash = "";
                string pageOutPath = "";

                // 生成js函数简写
                scripts.AppendLine("<script type=\"text/javascript\">");
                scripts.AppendLine("$=function(n){return document.getElementById('" + _PartId + "_'+n)}");
                MappingPath.ByPartVirPath(out pageOutPath, "$/", _PageVirPath, _PartName, ref pathFlash);
                scripts.AppendLine("$url=function(p){return p.replace( '$/', '"+pageOutPath+"' );}");
                scripts.AppendLine("</script>");

                // 生成相关运行时脚本引用
                XmlNodeList xl = _CtrlNode.GetNodes("files/file[@type='AjaxScript' and @runtimeRef='true']");
                Todo.DebugOut("xl.Count: "+xl.Count);
                // Each file of type AjaxScript with runtimeRef="true" gets a script tag; its value
                // is prefixed with "$/" and resolved against the part folder.
                if(xl!=null && xl.Count>0)
                foreach(XmlNode n in xl)
                {
                    srcUrl = XmlDo.GetAttr("value", n);
                    if(srcUrl=="")
                        continue;
                    MappingPath.ByPartVirPath(out pageOutPath, "$/" + srcUrl, _PageVirPath, _PartName, ref pathFlash);
                    scripts.AppendLine("<script type=\"text/javascript\" src='" + pageOutPath + "'></script>");
               }

                // 设置前置HTML网页代码基本内容
                ltrFront.Text = scripts.ToString();
                #endregion
            }

            // A border is used only when both the front and the behind HTML are present. Border
            // CSS is then placed before the part CSS, so part rules win at equal specificity.
            if (frontHtml != "" && behindHtml != "")
            {
                // 设置边框
                hasBorder = true;

                //============= 设置 部件框
                partCss = borderCss + partCss;       //Css url 不一定是partCss里面，需在部件级Css对照单独设置
            }

            // 设置CSS
            ltrFront.Text += ProcessCssText(partCss, partBoxStyle);

            // 为前置HTML网页代码添加边框头部内容
            // 为后置HTML网页代码添加边框尾部内容
            if (hasBorder)
            {
                // The front literal ends up as scripts, then style, then border header; the behind
                // literal holds only the border footer.
                ltrFront.Text += frontHtml;
                ltrBehind.Text += behindHtml;
            }
        }

        /// <summary>
        /// 处理样式文本（将CSS文件路径转换为虚拟相对路径，需要考虑到默认模板）
        /// </summary>
        private string ProcessCssText(string cssText, string partBoxStyle)
        {
            //部件单元(Part Unit)::CssPartName{CssStyleName1:CssStyleCode;CssStyleName2:CssStyleCode}
            MatchCollection ruleMs = ruleRg.Matches(cssText);
            // ruleRg splits the text into "selectors{declarations}" units. The method returns ""
            // when there is no rule and no box style.
            Todo.DebugOut("PartLoader.ProcessCssText Start Rules Match!");

            if ((ruleMs == null || ruleMs.Count < 1) && partBoxStyle == "")
                return "";

            //========================================
            StringBuilder sbCss = new StringBuilder();

            sbCss.AppendLine("<style type=\"text/css\" media=\"screen\">");
            Todo.DebugOut("PartLoader.ProcessCssText   ruleMs.Count=" + ruleMs.Count);

            //========================
            //items style
            if (partBoxStyle != "")
            {
                // The box style applies to the wrapper table itself.
                sbCss.AppendLine("#"+_PartShowId+" {" + partBoxStyle+"}");
            }

            //遍历 Css 部件单元(Part Unit) 
            //部件单元(Part Unit)::CssPartName{CssStyleName1:CssStyleCode;CssStyleName2:CssStyleCode} 
            foreach (Match ruleMatched in ruleMs)
            {
                if (!ruleMatched.Success)
                    continue;

                //===============
                //CssPartName{CssStyleName1:CssStyleCode;CssStyleName2:CssStyleCode},获取大括号里面的样式名称和值
                string _cssPartName = ruleMatched.Groups[1].Value.Trim();
                // Selectors are scoped when emitted below: "a, .t" becomes "#P5 a,#P5 .t" for part
                // 5.
                string _cssStyleCodes = ruleMatched.Groups[2].Value.Trim();

                //如果没有设置样式，则忽略之
                if (_cssStyleCodes == "")
                    continue;

                //==========
                Match urlMatched = urlRg.Match(_cssStyleCodes);
                // Only the first url(...) in each rule is rewritten; every identical occurrence of
                // that text is replaced with the converted url('...').
                if (urlMatched.Success)
                {
                    //匹配网页地址语句
                    string srcDoc = urlMatched.Groups[1].Value;
                    //匹配网页地址
                    string srcUrl = urlMatched.Groups[2].Value;
                    //网址转换
                    string newUrl = ConvertCssUrl(srcUrl);

                    //将存在的CSS风格转换 组成新的网页地址语句
                    newUrl = "url('" + newUrl + "')";
                    _cssStyleCodes = _cssStyleCodes.Replace(srcDoc, newUrl);
                }

                // 添加 part 样式语句，逗号分开的每个选择器都加上部件 id
                sbCss.AppendLine("#"+_PartShowId+" " + Regex.Replace(_cssPartName, @"\s*,\s*", ",#" + _PartShowId + " ") + "{" + _cssStyleCodes + "}");
            }

            sbCss.AppendLine("</style>");

            return sbCss.ToString();
        }

        /// <summary>
        /// 转换CSS相关的地址(返回值为已经转换过的地址，可直接调用)
        /// 如果没有转换，返回原值
        /// </summary>
        private string ConvertCssUrl(string srcUrl)
        {
            // An empty or whitespace-only URL yields "".
            srcUrl = srcUrl.Trim();
            if (srcUrl == "")
                return "";

            Todo.DebugOut("PartLoader.ConvertCssUrl start   srcUrl="+srcUrl);
            string url = "";

            FileDo.RegularPath(ref srcUrl, false);
            // Site-relative mapping is tried first, then part-relative mapping; if neither
            // applies, the normalised URL is returned unchanged.
            if (MappingPath.BySiteVirPath(out url, srcUrl, _PageVirPath, ref siteRelPath))
                return url;
            if (MappingPath.ByPartVirPath(out url, srcUrl, _PageVirPath, _PartName, ref partRelPath))
                return url;

            Todo.DebugOut("PartLoader.ConvertCssUrl end   srcUrl=" + srcUrl);
            return srcUrl;
        }

        #endregion
    }
}
