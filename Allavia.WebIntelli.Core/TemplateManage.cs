using System;
using System.IO;
using System.Xml;
using Allavia.Quick;

namespace Allavia.WebIntelli.Core
{
    /// <summary>
    /// 母版模板与边框模板
    /// 边框模板存于 BorderTemplateResourcePath 的 borderTemplates.define 中，
    /// 其 GIF 图片随资源复制到各站点的 ~PBT_Res\，按颜色变换后存入 ~PBT_Res\image\
    /// </summary>
    public static class TemplateManage
    {
        private static string BorderDefineFile
        {
            get
            {
                // The configured folder is joined to the file name with no separator, so the
                // setting has to end with one.
                return Common.Common.GetPath("BorderTemplateResourcePath") + "borderTemplates.define";
            }
        }

        /// <summary>
        /// 将样式里的 $color 替换为指定色
        /// </summary>
        public static void ReplaceColorByColor(string color, ref string css)
        {
            if (css == null)
                return;
            css = css.Replace("$color", color);
        }

        /// <summary>
        /// 读取边框模板：CSS 与前后 HTML 中的 $color 换为指定色，并生成该颜色的边框图片
        /// </summary>
        public static void ReadBorderTemplate(string templateName, string color, string siteRootPath,
            out string borderCss, out string frontHtml, out string behindHtml)
        {
            borderCss = "";
            frontHtml = "";
            behindHtml = "";
            XmlDoc dom = new XmlDoc(BorderDefineFile);
            // Single quotes are stripped so the name cannot close the XPath string literal early.
            // A request for "o'k" looks up "ok".
            XmlNodeList nodes = dom.GetNodes("//borderTemplate[@name='" + templateName.Replace("'", "") + "']");
            if (nodes == null || nodes.Count < 1)
                throw new InnerAppExp("TemplateManage.ReadBorderTemplate", "边框模板不存在：" + templateName, -1);
            // When several templates share a name, only the first in document order is used.
            XmlElem tp = new XmlElem(nodes[0]);
            borderCss = tp.GetElem("css").FirstCData;
            frontHtml = tp.GetElem("frontHtml").FirstCData;
            behindHtml = tp.GetElem("behindHtml").FirstCData;
            ReplaceColorByColor(color, ref borderCss);
            ReplaceColorByColor(color, ref frontHtml);
            ReplaceColorByColor(color, ref behindHtml);

            string image = tp["image"];
            if (!string.IsNullOrEmpty(image))
            {
                string resPath = siteRootPath + @"~PBT_Res\";
                FolderDo.Create(resPath + @"image");
                // The output pattern keeps the source stem, e.g. "simple.gif" gives
                // "simple_*.gif". Sources are read from ~PBT_Res\ and results are written to its
                // image folder.
                string gif = GifColor.ChangeGif(color, image, Path.GetFileNameWithoutExtension(image) + "_*.gif",
                    resPath, resPath + @"image\", "~/~PBT_Res/image/");
                // A failed image conversion is only logged. The CSS and HTML are still returned.
                if (gif == "")
                    Todo.DebugOut("[TemplateManage.ReadBorderTemplate] 边框图片变色失败：" + image);
            }
        }

        /// <summary>
        /// 列出母版模板（SiteTemplatePackagePath 中的 name.rar）
        /// </summary>
        /// <returns>如：[{name:'basic',title:'basic',imgSrc:''}]</returns>
        public static string ListSiteTemplateJson()
        {
            string rtn = "";
            string path = Common.Common.GetPath("SiteTemplatePackagePath");
            // A missing package folder gives an empty list, not an error.
            if (!Directory.Exists(path))
                return "[]";
            foreach (string file in Directory.GetFiles(path, "*.rar"))
            {
                string name = Path.GetFileNameWithoutExtension(file);
                rtn += (rtn == "" ? "" : ",") + "{name:'" + name + "', title:'" + name + "', imgSrc:''}";
            }
            return "[" + rtn + "]";
        }

        /// <summary>
        /// 列出边框模板，category 为空时列出全部
        /// </summary>
        /// <returns>如：[{name:'simple',title:'简单边框',imgSrc:'../../~PBT_Res/simple.gif'}]</returns>
        public static string ListBorderTemplateJson(string category, string color)
        {
            XmlDoc dom = new XmlDoc(BorderDefineFile);
            XmlNodeList nodes = dom.GetNodes("//borderTemplate");
            // A null node list returns null here, not "[]" as in ListSiteTemplateJson.
            if (nodes == null)
                return null;
            string rtn = "";
            foreach (XmlNode node in nodes)
            {
                XmlElem tp = new XmlElem(node);
                // The category filter is an exact, case-sensitive comparison.
                if (!string.IsNullOrEmpty(category) && tp["category"] != category)
                    continue;
                rtn += (rtn == "" ? "" : ",") + "{name:'" + tp["name"] + "', title:'" + tp["title"]
                    + "', imgSrc:'../../~PBT_Res/" + tp["image"] + "'}";
            }
            return "[" + rtn + "]";
        }
    }
}
