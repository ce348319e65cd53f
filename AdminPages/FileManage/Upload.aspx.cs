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
        int chrFiles = fileName.LastIndexOfAny(new char[] { '\\', '/' }) + 1;
        fileName = fileName.Substring(chrFiles);
		string postedFile = path + "\\" + fileName.Trim();
		Todo.DebugOut("upload uploadPath: " + postedFile);

		try
		{
			FileUpload1.PostedFile.SaveAs(postedFile);


			if (UploadCheck.Checked && rgRarFile.IsMatch(fileName))
			{
				files.UpLoadFile(postedFile, dstPath, true);
			}
			else
			{
				files.UpLoadFile(postedFile, dstPath, false);
			}

			FolderDo.SureInexists(path);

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

public partial class File_Operate : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
	{
		string opType, siteName, srcPath, dstPath, newName, path;

		FileManage fileManage;
		bool result = false;
		try
		{
			opType = NowRequest.Get("optype").ToLower();
			srcPath = Server.UrlDecode(NowRequest.Get("srcpath"));
            newName = NowRequest.Get("newname");
			path = Server.UrlDecode(NowRequest.Get("path"));
			dstPath = Server.UrlDecode(NowRequest.Get("dstpath"));
			siteName = NowRequest.Get("sitename");
			fileManage = SiteManage.Sites[siteName].Files;
			
			switch (opType)
			{
				case "addfolder":
                    result = fileManage.CreateFolder(path);
					if (result)
						Response.Write("ok;");
					else
						Response.Write("error;该文件夹不存在！");
					break;
				case "clonepage":
					result = fileManage.ClonePage(path);
					if (result)
						Response.Write("ok;");
					else
						Response.Write("error;复制页面失败");
					break;
				case "freshpage":
					result = fileManage.FreshPage(path);
					if (result)
						Response.Write("ok;");
					else
						Response.Write("error;复制页面失败");
					break;
				case "convert":
					string ext = FileDo.GetExtension(path).ToLower();
					if (ext == "html" || ext == "htm")
					{
						result = fileManage.ConvertToPage(path);
						if (result)
							Response.Write("ok;");
						else
							Response.Write("error;操作失败！");
					}
					else
					{
						Response.Write("error;文件类型错误！  ext=" + ext + "  path=" + path);
					}
					break;
				case "delfolder":
					result = fileManage.DeleteFolder(path);
					if (result)
						Response.Write("ok;");
					else
						Response.Write("error;删除失败！");
					break;
				case "delfile":
					result = fileManage.DeleteFile(path);
					if (result)
						Response.Write("ok;");
					else
						Response.Write("error;删除失败！");
					break;
				case "renfolder":
                    result = fileManage.RenameFolder(path, newName);
					if (result)
						Response.Write("ok;");
					else
						Response.Write("error;重命名失败");
					break;
				case "renfile":
                    result = fileManage.RenameFile(path, newName);
					if (result)
						Response.Write("ok;");
					else
						Response.Write("error;重命名失败");
					break;
				case "copyfile":
					result = fileManage.CopyFile(srcPath, dstPath);
					if (result)
						Response.Write("ok;");
					else
						Response.Write("error;重命名失败");
					break;
				case "copyfolder":
					result = fileManage.CopyFolder(srcPath, dstPath);
					if (result)
						Response.Write("ok;");
					else
						Response.Write("error;重命名失败");
					break;
				case "movefile":
					result = fileManage.MoveFile(srcPath, dstPath);
					if (result)
						Response.Write("ok;");
					else
						Response.Write("error;粘贴操作失败");
					break;
				case "movefolder":
					result = fileManage.MoveFolder(srcPath, dstPath);
					if (result)
						Response.Write("ok;");
					else
						Response.Write("error;粘贴操作失败");
					break;
				default:
					Response.Write("error;指令格式错误");
					break;
			}
		}
		catch (InnerAppExp ie)
		{
			Response.Write("error;内部错误: " + ie.Output);
		}
		catch (Exception ex)
		{
			Response.Write("error;未知异常: " + ex.Message);
		}
		finally
		{
			Response.End();
		}
	}
}
