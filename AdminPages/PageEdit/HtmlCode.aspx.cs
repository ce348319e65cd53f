/*
 * Loads one site file into a text box and, on postback, saves text that comes back in a hidden
 * field. Page_Load resolves the site and path from the query and records the full path in
 * ViewState. btnSave_Click then URL-decodes the hidden field's value and writes it to that path.
 */
using Allavia.Quick;
using Allavia.WebIntelli.Core;
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class PageEdit_HtmlCode : System.Web.UI.Page
{
    string virPath;
    string fullPath;
    string siteName;

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            virPath = NowRequest.Get("path");
            siteName = NowRequest.Get("sitename");
            if (virPath == "" || siteName == "")
            {
                lbInfo.Text = "文件打开失败，参数错误!";
                return;
            }
            WebSite site = SiteManage.Sites[siteName];
            if (site == null)
            {
                lbInfo.Text = "文件打开失败，未找到站点!";
                return;
            }
            FileManage files = site.Files;
            fullPath = files.GetFullPath(virPath);
            // Kept in ViewState because the fields do not survive to the save postback.
            this.ViewState["fullPath"] = fullPath;
            if (!FileDo.IsExists(fullPath))
            {
                lbInfo.Text = "文件打开失败，未找到指定文件!";
                return;
            }
            tbFileContent.Text = FileDo.LoadByGB(fullPath);
            btnSave.Enabled = true;
            return;
        }
    }

    protected void btnSave_Click(object sender, EventArgs e)
    {
        fullPath = NowRequest.Get("fullPath", this.ViewState);
        if (fullPath == "")
        {
            lbInfo.Text = "文件保存失败，文件路径参数丢失!";
            return;
        }
        if (FileDo.IsExists(fullPath) == false)
        {
            lbInfo.Text = "文件保存失败，未找到指定文件!";
            return;
        }
        // The hidden field, not tbFileContent, supplies the saved text. It is URL-decoded first,
        // so for example %3Cp%3E is written as <p>.
        string content = hfHtmlText.Value;
        content = Server.UrlDecode(content);
        if (!FileDo.SaveByGB(fullPath, content))
        {
            lbInfo.Text = "保存失败，出现内部错误!";
            return;
        }
        // Putting the decoded text back means the re-rendered page carries the saved text in the
        // hidden field.
        hfHtmlText.Value = content;
    }
}
