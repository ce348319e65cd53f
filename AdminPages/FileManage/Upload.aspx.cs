/*
 * Saves an uploaded file into a new temporary folder, passes it to the chosen site's file manager
 * for the destination path, and removes the temporary folder on each outcome. Page_Load runs
 * before the button's click handler and sets the fields that handler uses.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;
using Allavia.Quick;
using Allavia.WebIntelli.Core;
using Allavia.WebIntelli.Common;

/// <summary>
/// 文件上传
/// </summary>
public partial class FileManage_Upload : System.Web.UI.Page
{
	private static Regex rgRarFile = new Regex(@"\.rar$",RegexOptions.IgnoreCase);
	private string dstPath;
	private string siteName;
	private FileManage files;

	protected void Page_Load(object sender, EventArgs e)
	{
		dstPath = NowRequest.Get("dstpath");
		siteName = NowRequest.Get("sitename");
		if (dstPath == "" || siteName == "")
			return;

		WebSite site = SiteManage.Sites[siteName];
		if (site == null)
			return;
		files = site.Files;
	}

	protected void btnOK_Click(object sender, EventArgs e)
	{
		string path = Common.CreateTmporary();
		Todo.DebugOut("upload tempPath: " + path);

        string fileName = FileUpload1.PostedFile.FileName;
        if (fileName == "")
		{
			lbResult.Text = "不允许为空!!!";
			FolderDo.SureInexists(path);
			return;
		}
        // 只取文件名：去掉客户端给出的目录部分（\ 或 / 分隔）
        int nameStart = fileName.LastIndexOfAny(new char[] { '\\', '/' }) + 1;
        // Example: "C:\docs\a.rar" gives nameStart 8 and "a.rar"; a name without a separator gives
        // -1 + 1 = 0 and stays whole.
        fileName = fileName.Substring(nameStart);
		string postedFile = path + "\\" + fileName.Trim();
		Todo.DebugOut("upload uploadPath: " + postedFile);

		try
		{
			FileUpload1.PostedFile.SaveAs(postedFile);


			// Passes true only when the box is ticked and the name ends in .rar in any letter
			// case: "Pack.RAR" gives true, while "pack.zip" gives false.
			if (UploadCheck.Checked && rgRarFile.IsMatch(fileName))
			{
				files.UpLoadFile(postedFile, dstPath, true);
			}
			else
			{
				files.UpLoadFile(postedFile, dstPath, false);
			}

			FolderDo.SureInexists(path);

			// On success, sets the dialog's return value and closes it.
			Response.Write("<script type='text/javascript'>window.returnValue = 'ok';window.close();</script>");
			Response.End();
		}
		catch (Exception ex)
		{
			Todo.DebugOut("上传文件出现未知异常：" + ex.Message);
			lbResult.Text = "上传文件出错!";
			FolderDo.SureInexists(path);
		}
	}
}
