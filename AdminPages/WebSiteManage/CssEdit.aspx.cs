/*
 * Prepares an editing page on first load by reading a path and site name from the request, finding
 * the site in SiteManage.Sites, resolving the path to a full file path and checking that the file
 * exists. Each failing step writes its own message to lbInfo and stops there; only a complete
 * success fills the hidden fields and the file name label.
 */
using Allavia.Quick;
using Allavia.WebIntelli.Common;
using Allavia.WebIntelli.Core;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

public partial class WebSiteManage_CssEdit : System.Web.UI.Page
{
    /// <summary>
    /// The page object lasts one request and these are set only on first load, so on postbacks they
    /// stay null.
    /// </summary>
    private string virPath;
    private string fullPath;
    private string siteName;

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            virPath = NowRequest.Get("path");
            siteName = NowRequest.Get("sitename");
            if (virPath == "" || siteName == "")
            {
                lbInfo.Text = "文件打开失败，参数错误!";
            }
            else
            {
                WebSite webSite = SiteManage.Sites[siteName];
                if (webSite == null)
                {
                    lbInfo.Text = "文件打开失败，未找到站点!";
                }
                else
                {
                    FileManage files = webSite.Files;
                    fullPath = files.GetFullPath(virPath);
                    if (!FileDo.IsExists(fullPath))
                    {
                        lbInfo.Text = "文件打开失败，未找到指定文件!";
                    }
                    else
                    {
                        hfPagePath.Value = virPath;
                        hfSiteRootUrl.Value = webSite.FullUrl;
                        // The path comes from the request, so it is HTML-encoded before being
                        // shown as label text.
                        lbFileName.Text = "[" + HttpUtility.HtmlEncode(virPath) + "]";
                    }
                }
            }
        }
    }
}
