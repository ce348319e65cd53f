/*
 * Renders a website's folders and files as HTML for a BYTree control. OutputRootTree lists the
 * root's direct children and gives non-empty folders a FileTree.aspx URL for loading their
 * children later. OutputSubTree serves such a request: it turns the encoded path back into a
 * physical one and lists that folder if it lies under the site root. OutFolderTree instead
 * recurses through folders only, all expanded. FileType entries, keyed by lower-case extension or
 * by "_root", "_folder" and "_default", supply each node's icon, client event markup and hidden
 * flag.
 */
using System;
using System.Web;
using System.Text.RegularExpressions;
using System.IO;
using BYXX_oboutTree;
using System.Collections.Generic;

using Allavia.Quick;

using Allavia.WebIntelli.Common;

namespace Allavia.WebIntelli.Core
{
	public class FileTreeView : GenericBaseClass
	{
		#region 私有字段
		private string _rootPath;
    private string _siteName;
    private string _siteTitle;
    private FileManage _files = null;

    /// <summary>
    /// Markup and icon of the node being built; every Add method overwrites them for each node.
    /// </summary>
    private string sHtml,sIcon;
		/// <summary>
		/// Tree for the current Output call; each entry point creates a new one and disposes it
		/// after rendering.
		/// </summary>
		private BYTree oTree = null;
		/// <summary>
		/// Counter behind the fileNode IDs; it is never reset, so IDs stay unique across all trees
		/// built by one instance.
		/// </summary>
		private int nodeNum = 0;
    private Dictionary<string,FileType> _types = new Dictionary<string,FileType>();
		#endregion
		#region 静态字段
		private static string IconsPath = "../style/tree/icons";
		private static string ScriptPath = "../style/tree/script";
		private static string StylePath = "../style/tree/style/win2003L";
		/// <summary>
		/// Folder names left out of every tree, matched whole and ignoring case: "Bin" is excluded,
		/// but "binaries" is not.
		/// </summary>
		private static readonly Regex fdReg = new Regex(@"^(app_code|app_data|~sys|bin|admin|~parts)$",RegexOptions.IgnoreCase);
        #endregion

        #region 构造器

        /// <summary>
        /// Leaves the view not ready, with an empty type table, when the site has no file manager
        /// or its root folder does not exist.
        /// </summary>
        public FileTreeView( WebSite ws ,Dictionary<string,FileType> types)
		{
            this._isReady = false;
            if(ws == null || ws.Files == null)
                return;
            this._files = ws.Files;
            this._rootPath = ws.RootPath;
            this._siteName = ws.Name;
            this._siteTitle = ws.Title;
            if(!FolderDo.IsExists(this._rootPath))
                return;

            this._types = types;
            this._isReady = true;
		}
        #endregion

        #region 建构树
		#region 输出根目录树
		
		public string OutputRootTree()
		{
			oTree=new BYTree();
      
         
      FileType ftype = null;
      if (this._types.ContainsKey("_root"))
        ftype = this._types["_root"];
	    sHtml = "<span id='~\\' value = '~\\' title='" + this._siteTitle + "' style='cursor:pointer;' ";
      if(ftype != null && ftype.ClientEvent != "")
        sHtml += ftype.ClientEvent;
      sHtml = sHtml + " >" + this._siteTitle + "</span>";
      // Falls back to file_unkonw.gif when there is no _root type or it has no icon.
      sIcon = "file_unkonw.gif";
      if(ftype != null && ftype.IconFile != "")
        sIcon = ftype.IconFile;


	    

			oTree.AddRootNode(sHtml,true,sIcon);
			

			// Only the root's direct children are added; folders get load URLs instead of being
			// expanded.
			AppendChild(this._rootPath);
			string html = oTree.OutPutTree(IconsPath,ScriptPath,StylePath);
			oTree.Dispose();
            return html;

		}
		public string OutputSubTree(string subpath)
		{
            oTree = new BYTree();
			Todo.DebugOut("[FileTreeView.OutputSubTree]  subpath=" + subpath);
			oTree.IsSubTree = true;
			// Reverses the encoding made in AddFolder: '*' becomes '\' again, FileDo.RegularPath
			// normalises the path, and the leading ~\ is mapped to the physical root.
			subpath = subpath.Replace("*","\\");
			Todo.DebugOut("[FileTreeView.OutputSubTree]  subpath=" + subpath);
            FileDo.RegularPath(ref subpath, true);
			Todo.DebugOut("[FileTreeView.OutputSubTree]  subpath=" + subpath);
			subpath = subpath.Replace(@"~\",this._rootPath);
			Todo.DebugOut("[FileTreeView.OutputSubTree]  subpath=" + subpath);
			// A path outside the root gives an empty tree instead of a listing.
			if(IsUnderRoot(subpath))
				AppendChild(subpath);
			string html = oTree.OutPutTree(IconsPath,ScriptPath,StylePath);
			oTree.Dispose();
			return html;
		}

		public string OutFolderTree()
		{
			oTree=new BYTree();
                       
            
            FileType ftype = null;
            if (this._types.ContainsKey("_root"))
              ftype = this._types["_root"];
            sHtml = "<span id='~\\' value = '~\\' title='" + HttpUtility.HtmlEncode(this._siteTitle) + "' style='cursor:pointer;' ";
            if(ftype != null && ftype.ClientEvent != "")
              sHtml += ftype.ClientEvent;
            sHtml = sHtml + " >" + HttpUtility.HtmlEncode(this._siteTitle) + "</span>";
            sIcon = "file_unkonw.gif";
            if(ftype != null && ftype.IconFile != "")
              sIcon = ftype.IconFile;


          

			oTree.AddRootNode(sHtml,true,sIcon);
			// Folder recursion starts under the fixed parent id "root".
			DirectoryInfo folder = new DirectoryInfo(this._rootPath);
      AppendFolderChild(folder, "root"); 

			string html = oTree.OutPutTree(IconsPath,ScriptPath,StylePath);
			oTree.Dispose();
      return html;
		}
		#endregion
		#region 追加树结点
		private bool IsUnderRoot(string path)
		{
			// Both paths are made absolute and given a trailing separator before the
			// case-insensitive prefix test. With root C:\site, both C:\site\img and C:\site itself
			// pass, while C:\site2 fails.
			string sep = Path.DirectorySeparatorChar.ToString();
			string root = Path.GetFullPath(this._rootPath);
			if(!root.EndsWith(sep))
				root += sep;
			string full = Path.GetFullPath(path);
			if(!full.EndsWith(sep))
				full += sep;
			return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}
		/// <summary>
		/// 添加文件夹下的文件与子文件夹
		/// </summary>
		/// <param name="folderPath">文件夹路径</param>
		private void AppendChild(string folderPath)
		{
			DirectoryInfo folder = new DirectoryInfo(folderPath);
			FileSystemInfo[] subItems = folder.GetFileSystemInfos();
			foreach(FileSystemInfo fsi in subItems)
			{
				// Every child becomes a node under "root" whatever folder is listed, and folders
				// here are never expanded.
				if (fsi is FileInfo)
					AddFile((FileInfo)fsi,"root");
				else if (fsi is DirectoryInfo)
					AddFolder((DirectoryInfo)fsi,"root",false);
			}
		}
		private void AppendFolderChild(DirectoryInfo folderInfo,string pid)
		{
			DirectoryInfo[] subItems = folderInfo.GetDirectories();

			foreach(DirectoryInfo fd in subItems)
			{
				// AddFolder returns "" for excluded folders, so their whole subtrees are skipped.
				string p = AddFolder(fd,pid,true);
				if (p != "")
					AppendFolderChild(fd,p);
			}
		}
       
        #endregion


        #region 添加树节点
        /// <summary>
		/// 添加文件
		/// </summary>
		/// <param name="file">文件信息</param>
		/// <param name="pid">父结点</param>
		private void AddFile(FileInfo file,string pid)
		{
			
			string fileName = file.Name.Trim();

			// Names beginning with '~' are never shown.
			if (fileName[0] == '~')
				return;

			string extName = file.Extension.Trim().ToLower();
			string virtualPath = file.FullName;
            virtualPath = this._files.GetVirtualPath(virtualPath);

            FileType ftype = null;
            // Unknown extensions use the "_default" type; the file is left out when there is no
            // default entry or its type is hidden.
            if (!this._types.ContainsKey(extName))
            {
              extName = "_default";
              if (!this._types.ContainsKey("_default"))
                return ;
            }
            ftype = this._types[extName];
            if( ftype.IsHidden)
              return ;
            // Id, value and title are HTML-encoded, while ClientEvent is appended verbatim inside
            // the opening tag.
            sHtml = "<span id='" + HttpUtility.HtmlEncode(virtualPath) + "' value='" + HttpUtility.HtmlEncode(fileName) +"' title='\"" + HttpUtility.HtmlEncode(fileName) + "\"文件' style='cursor: pointer;' ";
            Todo.DebugOut("FileTreeView.AddFile    sHtml=" + sHtml);
            string newNodeID = "fileNode" + this.nodeNum++;
            if (ftype.ClientEvent != "")
              sHtml += ftype.ClientEvent;
            sHtml = sHtml + " >" + HttpUtility.HtmlEncode(fileName)+ "</span>";
            
            sIcon = "file_unkonw.gif";
            if(ftype.IconFile != "")
              sIcon = ftype.IconFile;
            this.oTree.AddNode(pid,newNodeID,sHtml,false,sIcon,null);
			
		}

		/// <summary>
		/// 添加文件夹
		/// </summary>
		/// <param name="folder">文件夹信息</param>
		/// <param name="pid">父结点</param>
		/// <returns></returns>
		private string AddFolder(DirectoryInfo folder,string pid,bool isExpand)
		{
			
			string fdName = folder.Name.Trim();

            //过滤掉 非资源管理类文件夹
            if (FileTreeView.fdReg.IsMatch(fdName))
                return "";
            if (fdName[0] == '~')
                return "";
			// A trailing backslash is added before the path is turned into a virtual path.
			string virtualPath = folder.FullName+'\\';
            virtualPath = this._files.GetVirtualPath(virtualPath);

            FileType ftype = null;
            if (this._types.ContainsKey("_folder"))
              ftype = this._types["_folder"];
            sHtml = "<span id='" + HttpUtility.HtmlEncode(virtualPath) + "' value = '" + HttpUtility.HtmlEncode(fdName) +"'  title='\"" + HttpUtility.HtmlEncode(fdName) + "\"文件夹' style='cursor: pointer;' ";
            if(ftype != null && ftype.ClientEvent != "")
              sHtml += ftype.ClientEvent;
            sHtml = sHtml + " >" + HttpUtility.HtmlEncode(fdName) + "</span>";
           
            string newNodeID = "fileNode" + this.nodeNum++;
            sIcon = "file_unkonw.gif";
            if(ftype != null && ftype.IconFile != "")
              sIcon = ftype.IconFile;
            // Expanded folders, used by OutFolderTree, get no URL and return their id so the
            // caller can recurse into them.
            if (isExpand)
            {
                this.oTree.AddNode(pid, newNodeID, sHtml, true, sIcon, null);
                return newNodeID;
            }

            string fileTreeAspUrl = "";
			DirectoryInfo fd = folder;
			FileSystemInfo[] subItems = fd.GetFileSystemInfos();
			bool lazySend = false;
			// A folder gets a load URL only if it holds something besides ~ap.aspx; an empty
			// folder, or one holding only ~ap.aspx, gets an empty URL.
			if(subItems.Length==1)
			{
				if(subItems[0].Name != "~ap.aspx")
					lazySend=true;
			}
			else if(subItems.Length>1)
			{
				lazySend=true;
			}
			if(lazySend)
			{
				string tmpString = virtualPath;
				// Backslashes become '*' before URL encoding, and OutputSubTree reverses this, so
				// ~\img\ travels as ~*img*.
				tmpString = tmpString.Replace(@"\","*");
				tmpString=HttpUtility.UrlEncode(tmpString).Trim();
				fileTreeAspUrl="FileTree.aspx?sitename=" + this._siteName + "&path=" + tmpString;
			}
			oTree.AddNode (pid,newNodeID,sHtml,false,sIcon,fileTreeAspUrl);
            return newNodeID;	
		}
		#endregion

        #endregion

	}
    /// <summary>
    /// Display settings for one kind of tree node; FileTreeView reads only ClientEvent, IconFile
    /// and IsHidden.
    /// </summary>
    public class FileType
    {
        public string Name = "";
        public string Title = "";
        public string ClientEvent = "";
        public string IconFile = "";
        public string Style ="";
        public string CssClass="";
        public bool IsHidden = false;
        public FileType(string clientEvent,string iconFile)
        {
            this.ClientEvent = clientEvent;
            this.IconFile = iconFile;
        }
        public FileType(bool isHidden)
        {
            this.IsHidden = isHidden;
        }
    }
}
