/*
 * Runs the same first-load checks for a page editor: request parameters, site lookup, full path
 * resolution and file existence, with each failure writing a message to lbInfo and stopping. On
 * success it fills hidden fields with the virtual path, the site's full URL and a factory URL.
 */
using Allavia.Quick;
using Allavia.WebIntelli.Common;
using Allavia.WebIntelli.Core;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

public partial class RenderAdmin_WebSiteManage_MainPageEditor : System.Web.UI.Page
{
    private string virPath;
    private string fullPath;
    private string siteName;

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            virPath = NowRequest.Get("path");
            siteName = NowRequest.Get("sitename");
            // Both parameters must be non-empty before the site lookup; if either is empty,
            // loading stops with a parameter-error message.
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
                    // The site's own FileManage resolves the path, so the same virtual path can
                    // map to a different file for each site.
                    fullPath = files.GetFullPath(virPath);
                    if (!FileDo.IsExists(fullPath))
                    {
                        lbInfo.Text = "文件打开失败，未找到指定文件!";
                    }
                    else
                    {
                        // The hidden fields carry these values into the rendered page, because the
                        // private fields are lost when the request ends.
                        hfPagePath.Value=virPath;
                        // The page is framed from the found site's own address, as in the
                        // stylesheet editor; the factory URL comes from Common.
                        hfSiteRootUrl.Value = webSite.FullUrl;
                        hfFactoryRootUrl.Value = Common.GetFactoryFullUrl();
                    }
                }
            }
        }
    }
}
