using System;
using System.IO;

namespace ElviBex
{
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
