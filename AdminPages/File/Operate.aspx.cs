using System;
using Allavia.Quick;
using Allavia.WebIntelli.Core;

public partial class File_Operate : System.Web.UI.Page
{
	/// <summary>
	/// Text reply for script callers: "ok;" or "error;" plus a message. finally always ends the
	/// response.
	/// </summary>
	protected void Page_Load(object sender, EventArgs e)
	{
		string opType, siteName, srcPath, dstPath, newName, path;

		FileManage fileManage;
		bool result = false;
		try
		{
			// Lower-casing makes the operation name case-insensitive.
			opType = NowRequest.Get("optype").ToLower();
			// Path values are URL-decoded once more here; newname and sitename are not.
			srcPath = Server.UrlDecode(NowRequest.Get("srcpath"));
            newName = NowRequest.Get("newname");
			path = Server.UrlDecode(NowRequest.Get("path"));
			dstPath = Server.UrlDecode(NowRequest.Get("dstpath"));
			siteName = NowRequest.Get("sitename");
			// An unknown site gives null here. Reading .Files then throws, and the last catch
			// reports it.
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
					// Only the extensions html or htm, compared without a leading dot, may be
					// converted.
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
			// Keeps the page markup out of the text reply.
			Response.End();
		}
	}
}
