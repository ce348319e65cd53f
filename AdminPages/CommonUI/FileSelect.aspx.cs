/*
 * Handles the confirm button of a file-picker dialog. It finds the site named in the request. It
 * then either saves an uploaded file into the folder typed in tbSelect, or takes tbSelect's text
 * as the chosen path. The result is sent back as a script that sets window.returnValue and closes
 * the window, and Response.End stops the normal page output after it.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Allavia.WebIntelli.Core;
using Allavia.Quick;
public partial class CommonUI_FileSelect : System.Web.UI.Page
{
    private bool isUpload;
    protected void Page_Load(object sender, EventArgs e)
    {
        
    }
    protected void btnConfirm_Click(object sender, EventArgs e)
    {
        string siteName = NowRequest.Get("sitename");
        WebSite webSite = SiteManage.Sites[siteName];
        // For an unknown site the handler returns without writing anything, so the page renders
        // normally and the dialog stays open.
        if (webSite == null)
            return;
        FileManage fileManage = webSite.Files;
        isUpload = this.chkUpload.Checked;
        string returnValue = "";
        
        if (isUpload)
        {
            string upPath = this.tbSelect.Text;
            Todo.DebugOut("upPath=" + upPath);
            // tbSelect's text is mapped through the site's FileManage to the physical folder that
            // receives the upload.
            upPath = fileManage.GetFullPath(upPath);
            Todo.DebugOut("upPath=" + upPath);
            if (!FolderDo.IsExists(upPath))
            {
                this.lbResult.Text = "上传路径错误，上传失败!";
                return;
            }
            string upFilePath = this.fuUpload.PostedFile.FileName;

            if (upFilePath == "")
            {
                this.lbResult.Text = "上传文件为空，上传失败!";
                return;
            }
            Todo.DebugOut("upFilePath=" + upFilePath);
            // The posted name may carry the client's directory, so only the text after the last
            // slash or backslash is kept. For example, "C:\docs\a.txt" gives "a.txt"; a name with
            // no separator gives -1 + 1 = 0, which keeps the whole string.
            string fileName = upFilePath.Substring(upFilePath.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
            Todo.DebugOut("upFileName=" + fileName);
            string trimmedName = fileName.Trim();
            // Blank names, "." and "..", and names containing characters invalid in a file name
            // are refused, so the save path names a file directly inside upPath.
            if (trimmedName == "" || trimmedName == "." || trimmedName == ".." || trimmedName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                this.lbResult.Text = "上传文件为空，上传失败!";
                return;
            }

            string savePath = upPath + @"\" + fileName.Trim();
            try
            {
                this.fuUpload.PostedFile.SaveAs(savePath);
            }
            catch (Exception ex)
            {
                Todo.DebugOut("CommonUI_FileSelect   上传文件'" + savePath + "'出现未知异常：" + ex.Message);
                this.lbResult.Text = "保存文件出错，上传失败!";
                return;
            }
            returnValue = fileManage.GetVirtualPath(savePath);
        }
        else
        {
            returnValue = this.tbSelect.Text;
        }
        if (returnValue != "")
        {
            FileDo.RegularPath(ref returnValue, false);
            returnValue = HttpUtility.JavaScriptStringEncode(returnValue);
            // After encoding, each '/' becomes two backslash characters, which the JavaScript
            // literal reads as one backslash, so the caller receives a backslash-separated path.
            returnValue = returnValue.Replace("/", @"\\");
            Response.Write("<script type='text/javascript'>window.returnValue='" + returnValue + "';window.close();</script>");
        }
        else
        {
            Response.Write("<script type='text/javascript'>window.close();</script>");
        }
        Response.End();
    }
}
