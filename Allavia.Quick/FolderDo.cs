using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Allavia.Quick
{
	public static class FolderDo
	{
		[DllImport("kernel32")]
		private static extern bool RemoveDirectory(string lpPathName);
		[DllImport("kernel32")]
		private static extern bool MoveFile(string lpExistingFileName, string lpNewFileName);
		[DllImport("kernel32")]
		private static extern int GetLastError();


		/// <summary>
		/// 创建指定的文件夹，如果文件夹已存在或创建过程出现问题则返回false。
		/// </summary>
		public static bool Create(string folderPath)
		{
			try
			{
				// An existing folder also yields false, so false does not tell "already there"
				// apart from a failed create.
				if (Directory.Exists(folderPath)) return false;
				Directory.CreateDirectory(folderPath);
				return true;
			}
			catch (Exception error)
			{
				Todo.DebugOut("创建文件夹“" + folderPath + "”出现异常：" + error.Message);
				return false;
			}
		}

		/// <summary>
		/// 创建新的文件夹，如果同名则尝试改变名字，成功返回成功创建的文件夹名字，否则返回空。
		/// </summary>
		/// <param name="parentFolder">父文件夹位置，全路径，不足100文件名都已存在，则返回空。</param> 
		/// <param name="name">基本名称，如果文件名已存在，则会为其添加上前后缀。</param>
		public static string CreateNew(string parentFolder, string name)
		{
			// SureExists creates a missing parent, so an absent parent is made rather than
			// rejected.
			if (parentFolder == "" || name == "" || !SureExists(parentFolder)) return "";
			string nowName = name;
			for (int i = 0; i < 100; i++)
			{
				string f1 = parentFolder + "\\" + nowName;
				if (!Directory.Exists(f1))
				{
					// This CreateDirectory is outside any try, so its exceptions reach the caller.
					Directory.CreateDirectory(f1);
					return nowName;
				}
				nowName = Todo.AdjustTitle(nowName);
			}
			return "";
		}
		/// <summary>
		/// 在指定的父文件夹中创建一个默认名字的新的文件夹。返回新建文件夹的绝对位置。如果操作失败或指定的父目录不存在则返回空。
		/// </summary>
		/// <param name="parentFolder">父文件夹的绝对路径。</param>
		/// <returns>返回新建文件夹的绝对位置。</returns>
		public static string CreateByDefaultName(string parentFolder)
		{
			// Returns the full path by joining the parent with whichever name CreateNew settled
			// on, not just that name.
			string retName = CreateNew(parentFolder, "新建文件夹");
			if (retName == "") return "";
			return parentFolder + "\\" + retName;
		}

		/// <summary>
		/// 删除指定选项(删除子目录及其包含的所有文件，不保存到回收站)。不用判断是文件还是文件夹。
		/// </summary>
		public static bool Delete(string srcFolder)
		{
			try
			{
				DirectoryInfo d = null;
				try
				{
					d = new DirectoryInfo(srcFolder);
				}
				catch (Exception e)
				{
					// A path that DirectoryInfo rejects returns false without being logged.
					return false;
				}
				// A folder that does not exist counts as already deleted.
				if (!d.Exists) return true;
				FileSystemInfo[] fileList = d.GetFileSystemInfos();
				foreach (FileSystemInfo fi in fileList)
				{
					// Files are deleted directly and subfolders recurse, so the folder is emptied
					// before RemoveDirectory runs. RemoveDirectory only removes empty directories.
					if (fi is FileInfo)
					{
						fi.Delete();
					}
					else
					{
						Delete(fi.FullName);
					}
				}
				// The native call returns false if the folder still holds any entry.
				return RemoveDirectory(srcFolder);
			}
			catch (Exception e)
			{
				Todo.DebugOut("删除文件夹“" + srcFolder + "”出现异常：" + e.Message);
				return false;
			}
		}

		/// <summary>
		/// 复制文件夹到指定位置(包含文件夹本身和子目录)。成功返回true。
		/// </summary>
		public static bool Copy(string srcFolderPath, string dstFolderPath)
		{
			// Copies including subfolders, and reports true only if the ErrorList's IsOK holds
			// once the whole tree is done.
			ErrorList ret = new ErrorList();
			Copy(srcFolderPath, dstFolderPath, ret, true);
			if (ret.IsOK) return true;
			return false;
		}
		/// <summary>
		/// 复制文件夹到指定位置。
		/// </summary>
		public static void Copy(string srcFolderPath, string dstFolderPath, ErrorList failFiles, bool isCopySub)
		{
			try
			{
				if (!Directory.Exists(srcFolderPath))
				{
					failFiles.Add("源文件夹不存在", -1);
					return;
				}
				try
				{
					// CreateDirectory does nothing for an existing folder, so copying into an
					// existing destination merges the two trees.
					Directory.CreateDirectory(dstFolderPath);
				}
				catch
				{
					failFiles.Add("无法创建目标文件夹" + dstFolderPath, -1);
					return;
				}
				// 任何子文件夹或文件失败，则整个复制失败（本文件夹再记一次失败，以免之后的成功掩盖它）
				bool failed = false;
				string[] childDirList = Directory.GetDirectories(srcFolderPath);
				if (childDirList.Length > 0 && isCopySub)
				{
					foreach (string childFolderPath in childDirList)
					{
						string childDstName = dstFolderPath + "\\" + Path.GetFileName(childFolderPath);
						Copy(childFolderPath, childDstName, failFiles, true);
						// The shared list's IsOK is read after each child, so a failure anywhere
						// below marks this level as failed too.
						failed |= !failFiles.IsOK;
					}
				}

				string[] fileList = Directory.GetFiles(srcFolderPath);

				if (fileList.Length > 0)
				{
					foreach (string fileFullName in fileList)
					{
						string newFileFullName = dstFolderPath + "\\" + Path.GetFileName(fileFullName);
						try
						{
							// File.Copy without the overwrite flag throws when the target file
							// exists, so such files are recorded as failures.
							File.Copy(fileFullName, newFileFullName);
						}
						catch
						{
							failFiles.Add(fileFullName, -1);
							failed = true;
						}
					}
				}
				if (!failed)
					failFiles.Success();
				else
					failFiles.Add(srcFolderPath, -1);
			}
			catch (Exception e)
			{
				failFiles.Add("未知异常：" + e.Message, -1);
			}
		}

		/// <summary>
		/// 移动文件(目录和文件)。移动成功返回true。
		/// </summary>
		public static bool Move(string srcFolderPath, string dstFolderPath)
		{
			try
			{
				if (srcFolderPath == "" || dstFolderPath == "" || !Directory.Exists(srcFolderPath)) return false;

				// The source keeps its own name inside dstFolderPath. For example, moving C:\a\b
				// to C:\x targets C:\x\b.
				dstFolderPath = dstFolderPath + "\\" + new DirectoryInfo(srcFolderPath).Name;
				return MoveFile(srcFolderPath, dstFolderPath);
			}
			catch (Exception e)
			{
				Todo.DebugOut("移动文件夹“" + srcFolderPath + "”到“" + dstFolderPath + "”出现异常：" + e.Message);
				return false;
			}
		}

		/// <summary>
		/// 改变指定的文件(或文件夹)的名字(新名字为不带目录名)。如果文件文件不存在或改名过程出现错误则返回false。
		/// </summary>
		public static bool Rename(string folderPath, string newName)
		{
			try
			{
				if (folderPath == "" || newName == "") return false;
				DirectoryInfo fi = new DirectoryInfo(folderPath);
				if (!fi.Exists) return false;
				// The renamed folder stays under the same parent. For example, C:\a\old with "new"
				// becomes C:\a\new, and the call is refused if a file or folder with that name
				// already exists.
				string newFullFolderName = fi.Parent.FullName + "\\" + newName;
				if (File.Exists(newFullFolderName) || Directory.Exists(newFullFolderName)) return false;
				return MoveFile(folderPath, newFullFolderName);
			}
			catch (Exception e)
			{
				Todo.DebugOut("重命名文件夹“" + folderPath + "” 为“" + newName + "”出现异常：" + e.Message);
				return false;
			}
		}

		/// <summary>
		/// 确保文件夹存在，不存在则创建。操作成功返回true，否则返回false。
		/// </summary>
		public static bool SureExists(string folderPath)
		{
			try
			{
				if (folderPath == "") return false;
				if (Directory.Exists(folderPath)) return true;
				Directory.CreateDirectory(folderPath);
				return true;
			}
			catch (Exception e)
			{
				Todo.DebugOut("确保文件夹“" + folderPath + "”存在(创建)，出现异常：" + e.Message);
				return false;
			}
		}

		/// <summary>
		/// 确保指定文件夹不存在，存在则删除。
		/// </summary>
		public static bool SureInexists(string folderPath)
		{
			try
			{
				// An empty path counts as nothing to delete and reports true.
				if (folderPath == "") return true;
				if (!Directory.Exists(folderPath)) return true;
				return Delete(folderPath);
			}
			catch (Exception e)
			{
				Todo.DebugOut("确保文件夹“" + folderPath + "”不存在(删除)，出现异常：" + e.Message);
				return false;
			}
		}

		/// <summary>
		/// 判断文件夹是否存在。
		/// </summary>
		public static bool IsExists(string folderPath)
		{
			try
			{
				return Directory.Exists(folderPath);
			}
			catch (Exception e)
			{
				Todo.DebugOut("判断文件夹“" + folderPath + "”是否存在，出现异常：" + e.Message);
				return false;
			}
		}
	}
}
