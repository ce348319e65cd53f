/*
 * Shows and saves a site page's attributes in a form: title, keywords, description, body
 * background and theme colour. Page_Load resolves the page on every request, since the page field
 * does not survive between requests, and fills the form only on first load. btnConfirm_Click
 * gathers the form into a collection and hands it to SetPageDataCol.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Allavia.WebIntelli.Core;
using Allavia.Quick;

public partial class PageMgmt_PageAttributes : System.Web.UI.Page
{
    private WebPage page;//当前页
    /// <summary>
    /// Set only after the page has been found; the confirm handler returns without saving when it
    /// is false.
    /// </summary>
    private bool isReady;


    protected void Page_Load(object sender, EventArgs e)
    {

        string siteName = NowRequest.Get("sitename");
        string pagePath = NowRequest.Get("pagepath");
        WebSite site = SiteManage.Sites[siteName];
        if (site == null)
        {
            lbInfo.Text = "读取属性失败，未找到站点!";
            return;
        }
        FileManage files = site.Files;
        page = files[pagePath];
        if (page == null)
        {
            lbInfo.Text = "读取属性失败，未找到动态页面";
            return;
        }
        this.isReady = true;
        // Filling only on first load keeps the values the user posted from being overwritten
        // before the click handler reads them.
        if (!IsPostBack)
        {

            NameValueCollection att = page.GetPageDataCol();
            if (att == null)
            {
                lbInfo.Text = "读取属性失败，内部错误!";
                return;
            }

            tbTitleText.Text = DataDo.Get("title", att);
            tbKeywords.Text = DataDo.Get("keywords", att);
            tbDescript.Text = DataDo.Get("description", att);

            tbBdBgColor.Text = DataDo.Get("bodyBackgroundColor", att);
            tbBgImg.Text = DataDo.Get("bodyBackgroundImage", att);
            lstBgImgRep.SelectedValue = DataDo.Get("bodyBackgroundImageRepMode", att);
            chkBgAttach.Checked = DataDo.GetBool("bodyBackgroundAttachMode", att);
            tbThemeColor.Text = DataDo.Get("themeColor", att);

            return;
        }
    }

    protected void btnConfirm_Click(object sender, EventArgs e)
    {
        if (!this.isReady)
        {
            return;
        }
        NameValueCollection att = new NameValueCollection(6);
        att["title"] = tbTitleText.Text;
        att["keywords"] = tbKeywords.Text;
        att["description"] = tbDescript.Text;

        att["bodyBackgroundColor"] = tbBdBgColor.Text;
        att["bodyBackgroundImage"] = tbBgImg.Text;
        att["bodyBackgroundImageRepMode"] = lstBgImgRep.SelectedValue;
        // The checkbox is saved as lower-case "true" or "false", which Page_Load reads back
        // through DataDo.GetBool.
        att["bodyBackgroundAttachMode"] = chkBgAttach.Checked.ToString().ToLower();
        att["themeColor"] = tbThemeColor.Text;

        bool isok = page.SetPageDataCol(att);
        if (isok)
        {
            // On success a script sets window.returnValue to "ok;" for the window that opened this
            // one as a dialog, then closes it. On failure the form stays open with the error
            // shown.
            Response.Write("<script type='text/javascript'>window.returnValue='ok;'; window.close();</script>");
            Response.End();
        }
        else
        {
            lbInfo.Text = "内部错误，保存属性失败";
        }
    }
}
