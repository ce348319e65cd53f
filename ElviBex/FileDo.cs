using System;
using System.Text.RegularExpressions;
using System.Text;
using System.IO;

namespace ElviBex
{
	public class FileDo
	{
		/// <summary>
		/// 创建(指定文件)文件，已存在则返回false。
		/// </summary>
		/// <param name="fileFullName">文件完整路径</param>
		public static Boolean Create(String fileFullName)
		{
			try
			{
				if (File.Exists(fileFullName))
				{//已经存在
					return false;
				}
				// Create returns an open stream, and it is closed at once so the new empty file is
				// not left locked.
				File.Create(fileFullName).Close();
				return true;
			}
			catch (Exception ex)
			{
				Todo.DebugOut("创建文件“" + fileFullName + "”出现异常：" + ex.Message);
				return false;
			}
		}
		/// <summary>
		/// 删除文件。文件不存在也返回false。
		/// </summary>
		/// <param name="fileFullName">文件完整路径</param>
		/// <returns>成功返回true，失败返回false</returns>
		public static Boolean Delete(String fileFullName)
		{
			try
			{
				if (!File.Exists(fileFullName))
				{
					return false;
				}

				File.Delete(fileFullName);
				return true;
			}
			catch (Exception ex)
			{
				Todo.DebugOut("Delete file '" + fileFullName + "' error: " + ex.Message);
				return false;
			}
		}
		/// <summary>
		/// 设置文件属性：ReadOnly或非ReadOnly
		/// </summary>
		/// <param name="fileFullName">文件名</param>
		/// <param name="isReadOnly">ReadOnly为true，否则false</param>
		/// <returns></returns>
		public static bool SetReadOnly(String fileFullName, bool isReadOnly)
		{
			try
			{
				FileInfo fi = new FileInfo(fileFullName);
				fi.IsReadOnly = isReadOnly;

				return true;
			}
			catch (Exception ex)
			{
				Todo.DebugOut("Set file '" + fileFullName + "' read only  error: " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// 复制文件。目标同名文件会被覆盖。dstFolderPath不存在会自动创建。
		/// </summary>
		/// <param name="srcFileFullName">源文件完整路径</param>
		/// <param name="dstFolderPath">目标文件夹，不存在会自动创建</param>
		/// <returns>true=成功，false=失败</returns>
		public static Boolean Copy(String srcFileFullName, String dstFolderPath)
		{
			try
			{
				FileInfo srcfileInfo = new FileInfo(srcFileFullName);
				if (!srcfileInfo.Exists)
				{
					return false;
				}

				if (!FolderDo.SureExists(dstFolderPath))
				{
					return false;
				}

				// The target keeps the source file name. With "d:\a.txt" and "e:\out", the target
				// is "e:\out\a.txt".
				string dstFileFullName = dstFolderPath + "\\" + srcfileInfo.Name;
				File.Copy(srcFileFullName, dstFileFullName, true);

				return true;
			}
			catch (Exception ex)
			{
				Todo.DebugOut("Copy file '" + srcFileFullName + "' to '" +
					dstFolderPath + "' error: " + ex.Message);
				return false;
			}
		}
		/// <summary>
		/// 复制文件，到指定文件夹，重新命名。目标同名文件会被覆盖。不存在目录会自动创建。
		/// </summary>
		/// <param name="srcFileFullName">源文件完整路径</param>
		/// <param name="dstFolderPath">目标文件夹。不存在目录会自动创建。</param>
		/// <param name="newFileName">新名字（只有名字，没有路劲)</param>
		public static Boolean Copy(String srcFileFullName, String dstFolderPath, String newFileName)
		{
			try
			{
				if (!File.Exists(srcFileFullName))
				{
					return false;
				}

				if (!FolderDo.SureExists(dstFolderPath))
				{
					return false;
				}

				string dstFileFullName = dstFolderPath + "\\" + newFileName;
				File.Copy(srcFileFullName, dstFileFullName, true);

				return true;
			}
			catch (Exception ex)
			{
				Todo.DebugOut("Copy file '" + srcFileFullName + "' to '" + dstFolderPath +
					"' name'" + newFileName + "' error: " + ex.Message);
				return false;
			}

		}

		/// <summary>
		/// 复制文件。目标同名文件会被覆盖。
		/// </summary>
		/// <param name="srcFileFullName">源文件完整路径</param>
		/// <param name="dstFileFullName">目标文件完整路径</param>
		/// <returns>true=成功，false=失败</returns>
		public static Boolean CopyEx(String srcFileFullName, String dstFileFullName)
		{
			try
			{
				if (!File.Exists(srcFileFullName))
				{
					return false;
				}

				File.Copy(srcFileFullName, dstFileFullName, true);

				return true;
			}
			catch (Exception ex)
			{
				Todo.DebugOut("Copy file '" + srcFileFullName + "' to '" +
					dstFileFullName + "' error: " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// 移动文件。dstFolderPath不存在会自动创建。
		/// </summary>
		/// <param name="srcFileFullName">源文件完整路径</param>
		/// <param name="dstFolderPath">目标文件夹，不存在会自动创建</param>
		/// <returns>true=成功，false=失败</returns>
		public static Boolean Move(String srcFileFullName, String dstFolderPath)
		{
			try
			{
				FileInfo srcfileInfo = new FileInfo(srcFileFullName);
				if (!srcfileInfo.Exists)
				{
					return false;
				}

				if (!FolderDo.SureExists(dstFolderPath))
				{
					return false;
				}

				string dstFileFullName = dstFolderPath + "\\" + srcfileInfo.Name;
				// Unlike Copy, this throws if the target exists, and that ends up as a false
				// return.
				File.Move(srcFileFullName, dstFileFullName);

				return true;
			}
			catch (Exception ex)
			{
				Todo.DebugOut("Move file '" + srcFileFullName + "' to '" +
					dstFolderPath + "' error: " + ex.Message);
				return false;
			}
		}
		/// <summary>
		/// 移动文件。
		/// </summary>
		/// <param name="srcFileFullName">源文件完整路径</param>
		/// <param name="dstFileFullName">目标文件完整路径</param>
		/// <returns>true=成功，false=失败</returns>
		public static Boolean MoveEx(String srcFileFullName, String dstFileFullName)
		{
			try
			{
				if (!File.Exists(srcFileFullName))
				{
					return false;
				}

				File.Move(srcFileFullName, dstFileFullName);

				return true;
			}
			catch (Exception ex)
			{
				Todo.DebugOut("Move file '" + srcFileFullName + "' to '" +
					dstFileFullName + "' error: " + ex.Message);
				return false;
			}
		}
		/// <summary>
		/// 重命名文件。
		/// </summary>
		/// <param name="fileFullName">原文件名</param>
		/// <param name="newName">新文件名</param>
		/// <returns>新文件名的完整路径，失败则返回空""</returns>
		public static String Rename(String fileFullName, String newName)
		{
			try
			{
				FileInfo fileInfo = new FileInfo(fileFullName);
				if (!fileInfo.Exists)
				{
					return "";
				}

				String dstFileFullName = fileInfo.DirectoryName + "\\" + newName;
				// Refuses when a folder of that name exists as well as a file, because the move
				// would fail or clash.
				if (File.Exists(dstFileFullName) || Directory.Exists(dstFileFullName))
				{// 目标文件或文件夹存在，拒绝执行
					return "";
				}

				File.Move(fileFullName, dstFileFullName);

				return dstFileFullName;
			}
			catch (Exception ex)
			{
				Todo.DebugOut("Rename file '" + fileFullName + "' to '" +
					newName + "' error: " + ex.Message);
				return "";
			}
		}

		/// <summary>
		/// 确保指定文件**不存在**。不存在或删除成功返回true，其他返回false。
		/// </summary>
		/// <param name="fileFullName">指定的文件完整路径</param>
		public static Boolean SureInexists(String fileFullName)
		{
			try
			{
				if (!File.Exists(fileFullName))
				{
					return true;
				}

				File.Delete(fileFullName);

				return true;
			}
			catch (Exception ex)
			{
				Todo.DebugOut("Make sure file '" + fileFullName + "' inexists (delete) error: " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// 确认文件是否存在
		/// </summary>
		/// <param name="fileFullName">指定的文件完整路径</param>
		/// <returns>true=存在，false=不存在</returns>
		public static Boolean IsExists(String fileFullName)
		{
			try
			{
				return File.Exists(fileFullName);
			}
			catch (Exception ex)
			{
				Todo.DebugOut("Check file '" + fileFullName + "' is exists error: " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// 支持GB编码
		/// </summary>
		/// <param name="fileFullName"></param>
		public static string LoadByGB(string fileFullName)
		{
			if (!File.Exists(fileFullName))
			{
				return "";
			}

			System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("gb2312");

			StreamReader sRead = null;
			try
			{
				sRead = new StreamReader(fileFullName, encoding);
			}
			catch (Exception ex)
			{
				Todo.DebugOut("[FileDo.SaveByGB] 创建'" + fileFullName + "'的读取器时出现异常：" + ex.Message);
				return "";
			}

			string srcString = "";
			try
			{
				srcString = sRead.ReadToEnd();
				sRead.Close();
				return srcString;
			}
			catch (Exception ex)
			{
				Todo.DebugOut("LoadFileByGB Error: Read File " + fileFullName + " : " + ex.Message);
				return "";
			}
			finally
			{
				sRead.Close();
			}
		}

		// 支持GB编码
		public static Boolean SaveByGB(string fileFullName, string content)
		{
			Encoding encoding = System.Text.Encoding.GetEncoding("gb2312");
			StreamWriter sWrite = null;
			try
			{
				// The second argument false truncates an existing file, so the whole content is
				// replaced.
				sWrite = new StreamWriter(fileFullName, false, encoding);
			}
			catch (Exception ex)
			{
				Todo.DebugOut("[FileDo.SaveByGB] 创建'" + fileFullName + "'的写入器时出现异常：" + ex.Message);
				return false;
			}

			try
			{
				sWrite.Write(content);
				sWrite.Flush();
				return true;
			}
			catch (Exception ex)
			{
				Todo.DebugOut("[FileDo.SaveByGB] 写文件'" + fileFullName + "'时出现异常：" + ex.Message);
				return false;
			}
			finally
			{
				sWrite.Close();
			}
		}

		/// <summary>
		/// 支持UTF8编码
		/// </summary>
		/// <param name="fileFullName"></param>
		public static string LoadByUTF8(string fileFullName)
		{
			if (!File.Exists(fileFullName))
			{
				return "";
			}

			System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("utf-8");

			StreamReader sRead = null;
			try
			{
				sRead = new StreamReader(fileFullName, encoding);
			}
			catch (Exception ex)
			{
				Todo.DebugOut("[FileDo.SaveByGB] 创建'" + fileFullName + "'的读取器时出现异常：" + ex.Message);
				return "";
			}

			string srcString = "";
			try
			{
				srcString = sRead.ReadToEnd();
				sRead.Close();
				return srcString;
			}
			catch (Exception ex)
			{
				Todo.DebugOut("LoadFileByGB Error: Read File " + fileFullName + " : " + ex.Message);
				return "";
			}
			finally
			{
				sRead.Close();
			}
		}

		// 支持UTF8编码
		public static Boolean SaveByUTF8(string fileFullName, string content)
		{
			Encoding encoding = System.Text.Encoding.GetEncoding("utf-8");
			StreamWriter sWrite = null;
			try
			{
				sWrite = new StreamWriter(fileFullName, false, encoding);
			}
			catch (Exception ex)
			{
				Todo.DebugOut("[FileDo.SaveByGB] 创建'" + fileFullName + "'的写入器时出现异常：" + ex.Message);
				return false;
			}

			try
			{
				sWrite.Write(content);
				sWrite.Flush();
				return true;
			}
			catch (Exception ex)
			{
				Todo.DebugOut("[FileDo.SaveByGB] 写文件'" + fileFullName + "'时出现异常：" + ex.Message);
				return false;
			}
			finally
			{
				sWrite.Close();
			}
		}

		#region 路径相关
		/// <summary>
		/// Matches a name that has an extension. The middle group is greedy, so the extension is
		/// the part after the last dot: "d:\a\b.c.txt" gives parent "d:\a\", main name "b.c" and
		/// extension "txt". A name that starts with a dot matches neither pattern.
		/// </summary>
		private static Regex file1Rg = new Regex(@"^(.*\\)?([^\\\/\.][^\\\/]*)\.([^\\\/\.]+)$", RegexOptions.Compiled);
		/// <summary>
		/// Fallback for a name with no dot at all: "d:\a\readme" gives parent "d:\a\" and main name
		/// "readme". A path ending in a separator, such as "d:\a\", matches neither pattern, so
		/// callers get "".
		/// </summary>
		private static Regex file2Rg = new Regex(@"^(.*\\)?([^\\\/\.][^\\\/\.]*)$", RegexOptions.Compiled);
		/// <summary>
		/// 获取给定文件路径的上级路径
		/// </summary>
		/// <param name="filePath">文件路径</param>
		/// <returns>文件的上级路径，非法路径返回空</returns>
		public static string GetParentPath(string filePath)
		{
			// Both patterns only accept "\" as a separator, so runs of "/" and "\" are first
			// collapsed into a single "\". "d:/a//b.txt" becomes "d:\a\b.txt".
			filePath = regularRg.Replace(filePath, "\\");
			Match fileMt = file1Rg.Match(filePath);
			if (fileMt.Success)
			{
				return fileMt.Groups[1].Value;
			}

			fileMt = file2Rg.Match(filePath);
			if (!fileMt.Success)
			{
				return "";
			}

			return fileMt.Groups[1].Value;
		}

		/// <summary>
		/// 获取给定文件路径的主名
		/// </summary>
		/// <param name="filePath">文件路径</param>
		/// <returns>文件的主名，非法路径返回空</returns>
		public static string GetMainName(string filePath)
		{
			filePath = regularRg.Replace(filePath, "\\");
			Match fileMt = file1Rg.Match(filePath);
			if (fileMt.Success)
			{
				return fileMt.Groups[2].Value;
			}

			fileMt = file2Rg.Match(filePath);
			if (!fileMt.Success)
			{
				return "";
			}

			return fileMt.Groups[2].Value;
		}

		/// <summary>
		/// 获取给定文件路径的扩展名。如1234.html将返回html。
		/// </summary>
		/// <param name="filePath">文件路径</param>
		/// <returns>文件的扩展名，非法路径返回空</returns>
		public static string GetExtension(string filePath)
		{
			filePath = regularRg.Replace(filePath, "\\");
			// Only the first pattern has an extension group, so a name without a dot returns ""
			// here instead of trying the fallback.
			Match fileMt = file1Rg.Match(filePath);
			if (!fileMt.Success)
			{
				return "";
			}

			return fileMt.Groups[3].Value;
		}

		/// <summary>
		/// 获取给定文件路径的三部分:上级，主名，扩展名。如1234.html将extension方法返回html。
		/// </summary>
		/// <param name="srcFilePath">输入的文件路径</param>
		/// <param name="parentPath">输出的文件的上级路径</param>
		/// <param name="mainName">输出的文件的主名</param>
		/// <param name="extension">输出的文件的扩展名</param>
		/// <returns>正则化后的路径，非法路径返回空</returns>
		public static string GetPath(string srcFilePath, out string parentPath, out string mainName, out string extension)
		{
			parentPath = ""; mainName = ""; extension = "";

			// The returned path is this normalised form, not the caller's input. An unmatched path
			// returns "" and leaves all three outputs as "".
			srcFilePath = regularRg.Replace(srcFilePath, "\\");
			Match fileMt = file1Rg.Match(srcFilePath);
			if (fileMt.Success)
			{
				parentPath = fileMt.Groups[1].Value;
				mainName = fileMt.Groups[2].Value;
				extension = fileMt.Groups[3].Value;
				return srcFilePath;
			}

			fileMt = file2Rg.Match(srcFilePath);
			if (!fileMt.Success)
			{
				return "";
			}

			parentPath = fileMt.Groups[1].Value;
			mainName = fileMt.Groups[2].Value;
			return srcFilePath;
		}

		/// <summary>
		/// 整理路径，将分割符统一为“/”或“\”。
		/// 整理同时将连续、混合的分隔符合并。如“\\\/\\//”将合并为一个“\”或“/”。
		/// </summary>
		/// <param name="path">路径(文件或文件夹)</param>
		/// <param name="isFileMode">是(为文件)否(为文件夹)</param>
		public static void RegularPath(ref string path, bool isFileMode)
		{
			if (isFileMode)
			{
				path = regularRg.Replace(path, "\\");
				return;
			}
			path = regularRg.Replace(path, "/");
		}
		/// <summary>
		/// Matches one or more separators of either kind, so a mixed run such as "\/\\" is replaced
		/// as a whole by a single separator.
		/// </summary>
		private static Regex regularRg = new Regex(@"[\\\/]+", RegexOptions.Compiled);

		#endregion

		#region processing
		/// <summary>
		/// 实现文件名的自动调整，以创建一个不存在的文件名；同时会对参数mainName作同步调整
		/// </summary>
		/// <param name="fullFolder">文件所在的文件夹，如"d:\abc\"，末尾需要用\或/结束</param>
		/// <param name="mainName">主名</param>
		/// <param name="extension">扩展名</param>
		/// <returns>自动调整后的完整路径，如"d:\abc\1234.html"</returns>
		public static string UniqueName(string fullFolder, ref string mainName, string @extension)
		{
			string srcFilePath;
			// This loop has no retry limit. It ends only when AdjustName produces a name that does
			// not exist yet. fullFolder is joined without a separator, so it must already end with
			// one. mainName is passed by reference, so the caller sees the adjusted name.
			while (true) // 通过循环寻找一个不存在的名字
			{
				// With fullFolder "d:\abc\", mainName "1234" and extension "html", the first
				// candidate is "d:\abc\1234.html".
				srcFilePath = fullFolder + mainName + "." + @extension;
				if (!IsExists(srcFilePath))
				{
					return srcFilePath;
				}
				mainName = Todo.AdjustName(mainName);
			}
		}



		#endregion
	}
}
