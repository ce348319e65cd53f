using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;
using System.IO;

namespace ElviBex
{
    // 内部异常，带UES编码
    public class InnerAppExp : ApplicationException
    {
        private int innerUES;
        public InnerAppExp(string source, string message, int ues)
            : base(message)
        {
            Todo.DebugOut("[" + source + "] " + ues + ";" + message);
            Source=source;
            innerUES = ues;
        }
        public InnerAppExp(string message, int ues)
            : base(message)
        {
            Todo.DebugOut(ues + ";" + message);
            innerUES = ues;
        }
        public InnerAppExp(string source, Exception ex, int ues)
            : base("未知异常：" + ex.Message, ex)
        {
            Todo.DebugOut("[" + source + "] " + ues + ";未知异常：" + ex.Message);
            Source = source;
            innerUES = ues;
        }
        public InnerAppExp(Exception ex, int ues)
            : base("未知异常：" + ex.Message, ex)
        {
            Todo.DebugOut(ues + ";未知异常：" + ex.Message);
            innerUES = ues;
        }
        public int UES { get { return innerUES; } }
        /// <summary>
        /// The format is "code;message", for example "-1;未知异常：..." when the wrapped exception
        /// constructors are used.
        /// </summary>
        public string Output { get { return innerUES + ";" + this.Message; } }
    }

    // 错误列表
    public class ErrorList
    {
        private StringCollection errmsgs;
        private List<int> errnums;
        private bool isOK;

        public ErrorList()
        {
            errmsgs = new StringCollection();
            errnums = new List<int>();
        }

        /// <summary>
        /// IsOK follows only the most recent entry. Code 0 marks success, and any other code marks
        /// failure.
        /// </summary>
        public void Add(string msg, int num)
        {
            Todo.DebugOut(num.ToString() + "" + msg + ";"); //作调式输出

            errmsgs.Add(msg);
            errnums.Add(num);
            if (num == 0)
            {
                isOK = true;
                return;
            }
            isOK = false;
        }

        public void Success()
        {
            errmsgs.Add("操作成功");
            errnums.Add(0);
            isOK = true;
        }

        public void Clear()
        {
            errmsgs.Clear();
            errnums.Clear();
        }

        /// <summary>
        /// The result has one slot per entry, so its length equals Count. Slots for code 0 entries
        /// stay null.
        /// </summary>
        public string[] GetMsg()
        {
            string[] res = new string[errmsgs.Count];
            for (int i = 0; i < errmsgs.Count; i++)
            {
                if (errnums[i] != 0)
                {
                    res[i] = errmsgs[i];
                }
            }

            return res;
        }

        /// <summary>
        /// Entries with code 0 are skipped. Message text is inserted without HTML encoding.
        /// </summary>
        public string GetHtmlOutput(string cssClass)
        {
            string res = "";
            for (int i = 0; i < errmsgs.Count; i++)
            {
                if (errnums[i] != 0)
                {
                    res = res + "<span class=\"" + cssClass + "\">" +
                        errnums[i] + " : " + errmsgs[i] + "</span>";
                }
            }

            return res;
        }

        public Int64 Count { get { return errmsgs.Count; } }
        public Boolean IsOK { get { return isOK; } }

    }

	public abstract class GenericBaseClass
	{
		protected bool _isReady = false;
		public bool IsReady { get { return _isReady; } }
		protected GenericBaseClass() { }
	}


	// 值集合，基于NameValueCollection实现
	public class ValueCol
	{
		private NameValueCollection _nvc;
		private NameValueCollection _wnvc;

		public ValueCol(NameValueCollection srcNvc)
		{
			_nvc = srcNvc;
		}

		public String this[string key]
		{
			get
			{
				if (_nvc != null)
				{
					return Todo.Get(key, _nvc);
				}
				return "";
			}
			set
			{
				// Both the new and the stored value are trimmed before comparing, so a change only
				// in surrounding spaces is not recorded as an edit.
				string tm = value.Trim();
				string dm = "";
				try
				{
					// A missing key makes the indexer return null, and Trim then throws. The catch
					// leaves dm as "", so any non-empty value counts as a change.
					dm = _nvc[key].Trim();
				}
				catch (Exception)
				{
					// 没有出错，可返回空
				}

				if (dm == tm)
				{// 没有更改直接返回
					return;
				}

				if (_wnvc == null)
				{
					_wnvc = new NameValueCollection();
				}

				// Add appends rather than replacing, so editing one key several times keeps every
				// edited value under that key in NeedWriteData.
				_wnvc.Add(key, tm);

				// The source collection passed to the constructor is updated in place, so the
				// caller's collection sees the new value too.
				_nvc[key] = tm;
			}
		}

		// 是否修改过
		public bool IsModified
		{
			get
			{
				// The write collection is only created on the first real change, so it stays null,
				// and this returns false, until then.
				if (_wnvc != null && _wnvc.HasKeys())
				{
					return true;
				}
				return false;
			}
		}

		// 需要修改的数据
		public NameValueCollection NeedWriteData { get { return _wnvc; } }

		#region 读取指定类型的数据
		public bool GetBool(string key)
		{
			return Todo.ToBool(this[key]);
		}
		public bool GetBool(string key, bool defaultValue)
		{
			return Todo.ToBool(this[key], defaultValue);
		}

		public int GetInt(string key)
		{
			return Todo.ToInt32(this[key]);
		}
		public int GetInt(string key, Int32 defaultValue)
		{
			return Todo.ToInt32(this[key], defaultValue);
		}
		#endregion

		#region 属性
		/// <summary>
		/// 数量
		/// </summary>
		public Int32 Count { get { return _nvc.Count; } }
		#endregion

	}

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

	/// <summary>
	/// 文件夹处理
	/// </summary>
	public static class FolderDo
	{
		/// <summary>
		/// 创建(指定的)文件夹，已存在则返回false。
		/// </summary>
		/// <param name="folderPath">待创建的文件夹完整路径</param>
		public static bool Create(string folderPath)
		{
			try
			{
				if (Directory.Exists(folderPath))
				{//已经存在
					return false;
				}
				Directory.CreateDirectory(folderPath);
				return true;
			}
			catch (Exception ex)
			{
				Todo.DebugOut("创建文件夹“" + folderPath + "”出现异常：" + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// 在指定的文件夹里创建一个指定名字的子文件夹；若已存在同名文件夹则自动调整名字直至成功(最多尝试100次)。
		/// </summary>
		/// <param name="parentFolder">指定的路径(文件夹)</param>
		/// <param name="name">文件夹名</param>
		/// <returns>成功返回新建文件夹名,失败返回空</returns>
		public static String CreateNew(String parentFolder, String name)
		{
			// An empty parent or name is refused up front. Otherwise the parent folder is created
			// if it is missing.
			if (parentFolder == "" || name == "" || !SureExists(parentFolder))
			{
				return "";
			}

			String tm = name;
			// Gives up after 100 candidates and returns "". A name is returned only once its
			// folder has actually been created.
			for (int i = 0; i < 100; ++i)
			{
				String srcFolderPath = parentFolder + "\\" + tm;
				if (!Directory.Exists(srcFolderPath))
				{// 创建新文件夹
					Directory.CreateDirectory(srcFolderPath);
					return tm;
				}
				// The adjusted name is the next candidate. The caller gets back only the final
				// name, not the full path.
				tm = Todo.AdjustTitle(tm);
			}
			return "";
		}

		/// <summary>
		/// 在指定的父文件夹里创建一个名为"新建文件夹"的文件夹
		/// </summary>
		/// <param name="parentFolder">指定的父文件夹</param>
		/// <returns>成功返回新建文件夹的完整路径,失败返回空</returns>
		public static String CreateByDefaultName(String parentFolder)
		{
			String name = CreateNew(parentFolder, "新建文件夹");
			if (name == "")
			{
				return "";
			}
			return parentFolder + "\\" + name;
		}

		/// <summary>
		/// 删除文件夹。srcFolder不存在也返回true。
		/// </summary>
		/// <param name="srcFolder">要删除的文件夹目录</param>
		/// <returns></returns>
		public static Boolean Delete(String srcFolder)
		{
			try
			{
				DirectoryInfo dir = null;
				try
				{
					dir = new DirectoryInfo(srcFolder);
				}
				catch (Exception)
				{
					return false;
				}

				if (!dir.Exists)
				{
					return true;
				}
				// The folder has to be emptied first, because removing a folder only works on an
				// empty one. Subfolders are handled by recursion and files are deleted directly.
				FileSystemInfo[] fileinfo = dir.GetFileSystemInfos(); //返回目录中所有文件和子目录
				foreach (FileSystemInfo fi in fileinfo)
				{
					if (fi is DirectoryInfo)            //判断是否文件夹
					{
						Delete(fi.FullName);
					}
					else
					{
						fi.Delete();
					}
				}

				// A folder that could not be emptied cannot be removed either, so the result of the
				// Win32 call answers for the whole tree.
				return RemoveDirectory(srcFolder);            //删除文件夹自己
			}
			catch (Exception ex)
			{
				Todo.DebugOut("删除文件夹“" + srcFolder + "”出现异常：" + ex.Message);
				return false;
			}
		}
		[System.Runtime.InteropServices.DllImport("kernel32")]
		private static extern bool RemoveDirectory(string lpPathName);

		/// <summary>
		/// 复制文件夹至文件夹。子级文件夹一起复制。
		/// </summary>
		/// <param name="srcFolderPath">源文件夹</param>
		/// <param name="dstFolderPath">目标文件夹(可自动创建)</param>
		/// <returns>失败则返回false</returns>
		public static Boolean Copy(String srcFolderPath, String dstFolderPath)
		{
			// The result is read from IsOK, which reflects the last entry recorded during the
			// copy.
			ErrorList err = new ErrorList();
			Copy(srcFolderPath, dstFolderPath, err, true);
			if (err.IsOK)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// 复制文件夹至文件夹。
		/// </summary>
		/// <param name="srcFolderPath">源文件夹</param>
		/// <param name="dstFolderPath">目标文件夹</param>
		/// <param name="failFiles">错误列表，可用于检查复制是否成功</param>
		/// <param name="isCopySub">是(是,复制子文件夹和子文件)，否(否,只复制子文件)</param>
		public static void Copy(String srcFolderPath, String dstFolderPath,
			ErrorList failFiles, bool isCopySub)
		{
			try
			{
				if (!Directory.Exists(srcFolderPath))
				{
					failFiles.Add("源文件夹不存在", -1);
					return;
				}

				// 确保目标文件夹存在
				try
				{
					// CreateDirectory does nothing when the folder already exists, so an existing
					// target is fine.
					Directory.CreateDirectory(dstFolderPath);
				}
				catch
				{
					failFiles.Add("无法创建目标文件夹" + dstFolderPath, -1);
					return;
				}

				// 任何子文件夹或文件失败，则整个复制失败
				bool failed = false;
				// 复制子文件夹
				String[] srcSubFolders = Directory.GetDirectories(srcFolderPath);
				if (srcSubFolders.Length > 0)
				{
					String wFolder;
					if (isCopySub)
					{
						foreach (String srcSubFolder in srcSubFolders)
						{
							// The destination is built the same way, from the last backslash
							// onwards, so dstFolderPath must not end with a separator. "s\sub"
							// copied into "d" becomes "d\sub".
							wFolder = dstFolderPath + srcSubFolder.Substring(srcSubFolder.LastIndexOf("\\"));
							Copy(srcSubFolder, wFolder, failFiles, isCopySub);
							failed |= !failFiles.IsOK;
						}
					}
				}

				// 复制文件
				String[] filesName = Directory.GetFiles(srcFolderPath);
				if (filesName.Length > 0)
				{
					String dstFileFullName;
					foreach (String srcFileFullName in filesName)
					{
						// The destination name is formed from the last backslash onwards, as for
						// the subfolders above.
						dstFileFullName = dstFolderPath + srcFileFullName.Substring(srcFileFullName.LastIndexOf("\\"));
						try
						{
							// 目标文件已存在时不覆盖
							File.Copy(srcFileFullName, dstFileFullName);
						}
						catch
						{
							// Each file that cannot be copied is recorded with -1, and the loop
							// goes on with the remaining files. This includes a target that
							// already exists, because the copy above is called without overwrite.
							failFiles.Add(srcFileFullName, -1);
							failed = true;
						}
					}
				}

				// Success appends a code 0 entry, which sets IsOK from this entry onwards; a failure
				// above is entered again for this folder, so a later success does not hide it.
				if (!failed)
					failFiles.Success();
				else
					failFiles.Add(srcFolderPath, -1);
			}
			catch (Exception ex)
			{
				failFiles.Add("未知异常：" + ex.Message, -1);
			}
		}

		/// <summary>
		/// 移动文件夹至文件夹。
		/// </summary>
		/// <param name="srcFolderPath">源文件夹</param>
		/// <param name="dstFolderPath">目标文件夹</param>
		/// <returns>拒绝移动(如目标已存在)或失败则返回false</returns>
		public static Boolean Move(String srcFolderPath, String dstFolderPath)
		{
			try
			{
				if (srcFolderPath == "" || dstFolderPath == "" || !Directory.Exists(srcFolderPath))
				{
					return false;
				}
				// The title keeps its leading backslash. "d:\x\y" gives "\y", so a destination of
				// "d:\z" becomes "d:\z\y". The destination therefore must not end with a
				// separator.
				String folderTitle = srcFolderPath.Substring(srcFolderPath.LastIndexOf("\\"));
				dstFolderPath = dstFolderPath + folderTitle;
				// The folder is moved with the Win32 MoveFile call, which returns false on failure
				// instead of throwing.
				return MoveFile(srcFolderPath, dstFolderPath);
			}
			catch (Exception ex)
			{
				Todo.DebugOut("移动文件夹“" + srcFolderPath + "”到“" +
					dstFolderPath + "”出现异常：" + ex.Message);
				return false;
			}
		}
		[System.Runtime.InteropServices.DllImport("kernel32")]
		private static extern bool MoveFile(string lpExistingFileName, string lpNewFileName);
		[System.Runtime.InteropServices.DllImport("kernel32")]
		private static extern int GetLastError();

		/// <summary>
		/// 重命名指定的文件夹
		/// </summary>
		/// <param name="folderPath">待修改的文件夹路径</param>
		/// <param name="newName">文件夹的新名字</param>
		/// <returns></returns>
		public static Boolean Rename(string folderPath, string newName)
		{
			try
			{
				if (folderPath == "" || newName == "")
				{
					return false;
				}

				DirectoryInfo dirInfo = new DirectoryInfo(folderPath);
				if (!dirInfo.Exists)
				{
					return false;
				}

				// 检查目标文件夹是否已存在，防止重名
				String nFolderFullPath = dirInfo.Parent.FullName + "\\" + newName;
				if (File.Exists(nFolderFullPath) || Directory.Exists(nFolderFullPath))
				{// 目标文件或文件夹存在，拒绝执行
					return false;
				}

				return MoveFile(folderPath, nFolderFullPath);
			}
			catch (Exception ex)
			{
				Todo.DebugOut("重命名文件夹“" + folderPath + "” 为“" +
					newName + "”出现异常：" + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// 确保文件夹**存在**,在不存在时创建
		/// </summary>
		/// <param name="folderPath">指定的文件夹路径，如果路径不存在自动创建。</param>
		/// <returns>true：已存在(自动创建或本来存在)，false：不存在(自动创建失败)</returns>
		public static Boolean SureExists(String folderPath)
		{
			try
			{
				// An empty path gives false here, while SureInexists treats an empty path as
				// already absent and gives true.
				if (folderPath == "")
				{
					return false;
				}

				if (Directory.Exists(folderPath))
				{
					return true;
				}

				Directory.CreateDirectory(folderPath);

				return true;
			}
			catch (Exception ex)
			{
				Todo.DebugOut("确保文件夹“" + folderPath + "”存在(创建)，出现异常：" + ex.Message);
				return false;
			}

		}

		/// <summary>
		/// 确保文件夹**不存在**，存在则删除
		/// </summary>
		/// <param name="folderPath">指定的文件夹路径(同时删除此文件夹内的所有文件和文件夹)</param>
		/// <returns>true：已成功执行(不存在或删除成功)，false：不成功</returns>
		public static Boolean SureInexists(String folderPath)
		{
			try
			{
				if (folderPath == "")
				{
					return true;
				}

				if (!Directory.Exists(folderPath))
				{
					return true;
				}

				return Delete(folderPath);
			}
			catch (Exception ex)
			{
				Todo.DebugOut("确保文件夹“" + folderPath + "”不存在(删除)，出现异常：" + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// 确定指定的文件夹是否存在
		/// </summary>
		/// <param name="folderPath">指定的文件夹路径</param>
		/// <returns>true：存在，false：不存在</returns>
		public static Boolean IsExists(String folderPath)
		{
			try
			{
				return Directory.Exists(folderPath);
			}
			catch (Exception ex)
			{
				Todo.DebugOut("判断文件夹“" + folderPath + "”是否存在，出现异常：" + ex.Message);
				return false;
			}
		}
	}

}
