/*
 * Admin start page that sends non-admin sessions to Login.aspx and keeps the URL tied to a running
 * site. With no sitename it forwards to the current site's name when that site is running. An
 * unknown or stopped sitename redirects back to the bare page, which then takes the first branch.
 */
using System;
using System.Web.UI;
using Allavia.Quick;
using Allavia.WebIntelli.Core;

public partial class _Default : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string adminName = NowRequest.Get("adminName", Session);        
        if (adminName != "admin")
        {
            Response.Redirect("Login.aspx");
            return;
        }

        string siteName = NowRequest.Get("sitename");
        WebSite nowSite = null;
        if (string.IsNullOrEmpty(siteName))
        {
            nowSite = SiteManage.NowSite;
            if (nowSite != null && nowSite.State == WebSiteState.Runing)
            {
                Response.Redirect("Default.aspx?sitename=" + nowSite.Name);
                return;
            }
        }
        else
        {
            nowSite = SiteManage.Sites[siteName];
            if (nowSite == null || nowSite.State != WebSiteState.Runing)
                Response.Redirect("Default.aspx");
        }
    }
}
