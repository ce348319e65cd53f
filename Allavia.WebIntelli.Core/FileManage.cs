using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Principal;
using System.Text.RegularExpressions;
using Allavia.Quick;
using Allavia.WebIntelli.Common;


namespace Allavia.WebIntelli.Core
{
    /// <summary>
    /// Disk folders, files and editable pages of one site. Pages are keyed by virtual path, which
    /// starts with "~\".
    /// </summary>
    public class FileManage : GenericBaseClass
    {
        /// <summary>
        /// Read once per application domain from configuration.
        /// </summary>
        private static readonly string RunSitesRootPath = Common.Common.GetPath( "RunSitesRootPath" );
        private static readonly string EndPageTemplateFile = Common.Common.GetPath("EndPageTemplateFile");
        private static readonly string PDFTemplateFile = Common.Common.GetPath("PDFTemplateFile");
        private static readonly string SiteMakeTemplatePath = Common.Common.GetPath("SiteMakeTemplatePath");
        private static readonly string BorderTemplateResourcePath = Common.Common.GetPath("BorderTemplateResourcePath");
        private static readonly string AppendPartRespPage = Common.Common.GetPath("AppendPartRespPage");

        // 辅助判断
        private static Regex aspxRg = new Regex(@"\.aspx$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Only .rar uploads are unpacked.
        /// </summary>
        private static Regex rarRg = new Regex(@"\.rar$", RegexOptions.IgnoreCase);

        //--------------------------------------------------------
        // 成员变量
        //--------------------------------------------------------
        private Dictionary<string, WebPage> _pages = new Dictionary<string, WebPage>();

        private WebSite _ownerSite = null;

        //--------------------------------------------------------
        // 构造函数
        //--------------------------------------------------------
        /// <summary>
        /// 指定一个父站点
        /// </summary>
        /// <param name="site"></param>
        internal FileManage( WebSite site )
        {
            _ownerSite = site;
        }

        //--------------------------------------------------------
        // 公开的 属性
        //--------------------------------------------------------

        //-------------------------------------------------------
        // 索引器
        //-------------------------------------------------------       
        /// <summary>
        /// 得到指定页面对象
        /// </summary>
        public WebPage this[string pageVirPath]
        {
            get
            {
                try
                {
                    // A missing key returns null and logs the key and the page count.
                    return (WebPage)_pages[pageVirPath];
                }
                catch (Exception eee)
                {
                    Todo.DebugOut("[FileManage[string]]   没有找到'" + pageVirPath + "'页面对象，异常：" + eee.Message);
                    Todo.DebugOut("[FileManage[string]]   包含 " + _pages.Count + " 个页面对象");
                    return null;
                }
            }
        }

        public int Count 
        {
            get
            {
                return _pages.Count;
            }
        }

        internal WebSite OwnerSite
        {
            get
            {
                return _ownerSite;
            }
        }

        //--------------------------------------------------------
        // 内部方法
        //--------------------------------------------------------
        /// <summary>
        /// 从本站点保存的所有磁盘文件
        /// </summary>
        /// <returns></returns>
        internal bool ClearSelf()
        {
            // Deletes the whole site root folder.
            return FolderDo.SureInexists(_ownerSite.RootPath);
        }


        internal void Create()
        {
            Todo.DebugOut("[FileManage.Create] start");
            // Requires Creating state and runs only once.
            if (_isReady || _ownerSite == null || _ownerSite.State != WebSiteState.Creating )
            {
                throw new InnerAppExp("", "参数错误，无", -1);
            }            
            // The copies below target RootPath, so the folder must be created and FolderName set
            // first.
            _ownerSite.FolderName = FolderDo.CreateNew(RunSitesRootPath, _ownerSite.Name);

            FolderDo.Copy( SiteMakeTemplatePath, _ownerSite.RootPath);
            // Shared resources go into ~PBT_Res, and an image subfolder is added there.
            FolderDo.Copy(BorderTemplateResourcePath, _ownerSite.RootPath + @"\~PBT_Res");

            FolderDo.Create( _ownerSite.RootPath + @"\~PBT_Res\image");
            
            _isReady = true;
        }

        /// <summary>
        /// Same steps as Create, but it leaves the manager not ready, so a later LoadList still
        /// scans for pages.
        /// </summary>
        internal void CreateDirectly()
        {
            Todo.DebugOut("FileManage.Create start");
            if (_isReady || _ownerSite == null || _ownerSite.State != WebSiteState.Creating )
            {
                throw new InnerAppExp("", "参数错误，无", -1);
            }
            _ownerSite.FolderName = FolderDo.CreateNew(RunSitesRootPath, _ownerSite.Name);

            FolderDo.Copy( SiteMakeTemplatePath, _ownerSite.RootPath);
            FolderDo.Copy(BorderTemplateResourcePath, _ownerSite.RootPath + @"\~PBT_Res");

            FolderDo.Create( _ownerSite.RootPath + @"\~PBT_Res\image");
        }

        internal void LoadToSelf()
        {
            if (_isReady || _ownerSite == null || _ownerSite.State != WebSiteState.Loading || _ownerSite.IsBackup )
            {
                throw new InnerAppExp("", "参数错误，" , -1);
            }
            LoadList();

        } // LoadToSelf

        internal void CloneToSelf( string srcPath)
        {
            // Cloning requires Cloning state and a non-empty source path.
            if (_isReady || _ownerSite == null || srcPath == "" ||  _ownerSite.State != WebSiteState.Cloning )
            {
                throw new InnerAppExp("", "参数错误，", -1);
            }
            try
            {
                _ownerSite.FolderName = FolderDo.CreateNew(RunSitesRootPath , _ownerSite.Name);

                // The whole source tree is copied and then scanned for pages.
                FolderDo.Copy(srcPath, _ownerSite.RootPath);

                LoadList(); 
            }
            catch (Exception eee)
            {
                throw new InnerAppExp("FileManage.CloneToSelf", "复制站点文件错误，原因：" + eee.Message, -1);
            }
        }

        internal void RestoreToSelf(string backupFile )
        {
            // Only Restoring state is checked here. Readiness is not checked.
            if (_ownerSite == null || _ownerSite.State != WebSiteState.Restoring )
            {
                throw new InnerAppExp("FileManage.RestoreToSelf", "参数错误，无法还原 Files", -1);
            }
            // A missing package throws before any folder is created.
            if (!FileDo.IsExists(backupFile))
            {
                throw new InnerAppExp("FileManage.RestoreToSelf", "包文件不存在，无法还原! backupFile=" + backupFile, -1);
            }           
            try
            {
                _ownerSite.FolderName = FolderDo.CreateNew(RunSitesRootPath, _ownerSite.Name);

                Common.Common.UncompressFile(backupFile, _ownerSite.RootPath);

                LoadList();
            }
            catch (InnerAppExp eee)
            {
                // InnerAppExp passes through as is. Other exceptions are wrapped.
                throw eee;
            }
            catch (Exception eee)
            {
                throw new InnerAppExp("FileManage.RestoreToSelf", eee, -1);
            }
        }

        internal void RestoreToSelfDirectly(string backupFile)
        {
            if (_ownerSite == null || _ownerSite.State != WebSiteState.Restoring)
            {
                throw new InnerAppExp("FileManage.RestoreToSelf", "参数错误，无法还原 Files", -1);
            }
            if (!FileDo.IsExists(backupFile))
            {
                throw new InnerAppExp("FileManage.RestoreToSelf", "包文件不存在，无法还原! backupFile=" + backupFile, -1);
            }
            try
            {
                // Uses the site name itself as the folder name and reuses an existing folder,
                // instead of creating a new one.
                FolderDo.SureExists(RunSitesRootPath + _ownerSite.Name);
                _ownerSite.FolderName = _ownerSite.Name;

                Common.Common.UncompressFile(backupFile, _ownerSite.RootPath);
                LoadList();
            }
            catch (InnerAppExp eee)
            {
                throw eee;
            }
            catch (Exception eee)
            {
                throw new InnerAppExp("FileManage.RestoreToSelf", eee, -1);
            }
        }
        /// <summary>
        /// 上传一个站点包文件
        /// </summary>
        /// <param name="uploadPath"></param>
        internal void Upload( string uploadPath )
        {
            // Does nothing unless the manager is ready and a path is given.
            if (!_isReady || uploadPath == "")
                return;

            // The "_Upload" template and the page scan happen only when unpacking reports success.
            // The manager is ready already, so the unpacked pages are scanned directly.
            if (Common.Common.UncompressFile( uploadPath , _ownerSite.RootPath ))
            {
                _ownerSite.Template = "_Upload";
                _GetPageList(_ownerSite.RootPath);
            } // if
        } // Upload

        /// <summary>
        /// 加载本站点下所有的辅助页面文件(带有 .define 文件的 *.aspx 文件)
        /// </summary>
        internal string[] LoadList()
        {
            // Scans only once and always returns null.
            if (_isReady)
                return null;
            _GetPageList(_ownerSite.RootPath);
            _isReady = true;
            return null;
        }

        /// <summary>
        /// Recursive walk. An .aspx file counts as a page only when a matching .define file exists
        /// next to it; for example, index.aspx needs index.aspx.define.
        /// </summary>
        private void _GetPageList( string tempPath )
        {
            DirectoryInfo dif = new DirectoryInfo(tempPath);
            string fileRealPath = "";

            foreach (FileSystemInfo fsi in dif.GetFileSystemInfos())
            {
                if (fsi is DirectoryInfo)
                {
                    fileRealPath = fsi.FullName;
                    _GetPageList(fileRealPath);
                }
                else if ((fsi is FileInfo) && fsi.Extension.ToLower().Equals(".aspx"))
                {
                    fileRealPath = fsi.FullName;
                    if (FileDo.IsExists(fileRealPath + ".define"))
                    {
                        LoadPage(fileRealPath);
                    }
                }
            }
        } // _GetPageList

        public WebPage LoadPage(string pageVirPath)
        {
            try
            { 
                // An empty path yields null.
                if(pageVirPath == string.Empty)
                    return null ;


                // Pages are keyed by virtual path, so the given path is converted before the
                // lookup.
                string fullPath =  GetVirtualPath(pageVirPath);
                WebPage aPage = null;

                // 若此页面尚未被加载，则进行处理
                if (!_pages.ContainsKey(fullPath))
                {
                    // 创建一个新的用来保存此页面的对象
                    aPage = new WebPage(this);

                    // 将此页面加载进去
                    aPage.Load(fullPath);

                    // 加保存本页面对象添加到本模型
                    _AppendPage(aPage);
                }
                else
                    aPage = _pages[fullPath];
                // 返回调用方法
                return aPage;
            }
            catch (InnerAppExp errInfo)
            {
                throw errInfo;
            }
            catch (Exception eeee)
            {
                throw new InnerAppExp("FileManage.LoadPage", eeee, -1);
            }
        }

        /// <summary>
        /// Registers the page and makes sure its parent folder holds a ~ap.aspx copy. A duplicate
        /// key makes Add throw, which is logged and reported as false.
        /// </summary>
        private bool _AppendPage(WebPage page)
        {
            string virPath = ""; 
            try
            {
                virPath = page.AspxVirtualPath;
                Todo.DebugOut("[FileManage._AppendPage]   virPath=" + virPath);
                _pages.Add(virPath, page);

                string parPath = page.ParentFullPath;
                Todo.DebugOut("[FileManage._AppendPage]  parPath='" + parPath);
                if (!FileDo.IsExists(parPath + "\\~ap.aspx"))
                {
                    FileDo.Copy(AppendPartRespPage, parPath);
                }

                return true;
            }
            catch (Exception eeee)
            {
                Todo.DebugOut("[FileManage._AppendPage]  添加动态页面对象'" + virPath + "'到字典出现异常：" + eeee.Message);
                return false; 
            }
        }

        /// <summary>
        /// 创建目录
        /// </summary>
        /// <param name="virPath">所在目录</param>
        /// <returns></returns>
        public bool CreateFolder(string virPath)
        {
            try
            {
                // Returns false for an empty path, or for a path outside the site root, since
                // GetFullPath returns empty for those.
                if (!_isReady || virPath == "")
                    return false;

                string fullPath = GetFullPath(virPath);
                if (fullPath == "")
                    return false;

                // The new folder gets a default name inside the target. Each new folder receives
                // the ~ap.aspx helper page.
                string dirName = FolderDo.CreateByDefaultName( fullPath );

                Todo.DebugOut("CreateFolder   fullPath=" + fullPath);

                if ( dirName != "" )
                {
                    FileDo.Copy( AppendPartRespPage, dirName);
                    Todo.DebugOut("CreateFolder   AppendPartRespPage=" + AppendPartRespPage);

                    return true;
                }
                else
                    return false;
            }
            catch (InnerAppExp errInfo)
            {
                throw errInfo;
            }
            catch (Exception eeee)
            {
                throw new InnerAppExp("FileManage.CreateFolder", eeee, -1);
            }
        }
        /// <summary>
        /// 删除目录
        /// </summary>
        /// <param name="virPath"></param>
        /// <returns></returns>
        public bool DeleteFolder(string virPath)
        {
            try
            {
                if (!_isReady || virPath == "")
                    return false;

                string fullPath = GetFullPath(virPath);
                return FolderDo.Delete(fullPath);
            }
            catch (InnerAppExp errInfo)
            {
                throw errInfo;
            }
            catch (Exception eeee)
            {
                throw new InnerAppExp("FileManage.DeleteFolder", eeee, -1);
            }
        }        
        /// <summary>
        /// 复制一个目录
        /// </summary>
        /// <param name="oldVirPath">源路径</param>
        /// <param name="newVirPath">目的位置</param>
        /// <returns></returns>
        public bool CopyFolder(string oldVirPath, string newVirPath)
        {
            try
            {
                if (!_isReady || oldVirPath == "" || newVirPath == "")
                    return false;

                string oldPath = GetFullPath(oldVirPath);
                string newPath = GetFullPath(newVirPath);
                if (oldPath == "" || newPath == "")
                    return false;

                DirectoryInfo fsi = new DirectoryInfo( oldPath );
                if (!fsi.Exists)
                    return false;

                string oldName = fsi.Name;
                string dstPath;
                for (int i = 0; i < 100; i++)
                {
                    dstPath = newPath + "\\" + oldName;

                    if (FolderDo.Copy(oldPath, dstPath))
                        return true;

                    oldName = Todo.AdjustName(oldName);
                }
                return false;
            }
            catch (InnerAppExp errInfo)
            {
                throw errInfo;
            }
            catch (Exception eeee)
            {
                throw new InnerAppExp("FileManage.CopyFolder", eeee, -1);
            }
                        
        }

        /// <summary>
        /// 移动文件夹
        /// </summary>
        /// <param name="oldVirPath">源位置</param>
        /// <param name="newVirPath">目的位置</param>
        /// <returns></returns>
        public bool MoveFolder(string oldVirPath, string newVirPath)
        {
            try
            {
                if (!_isReady || oldVirPath == "" || newVirPath == "")
                    return false;

                string oldPath = GetFullPath(oldVirPath);
                string newPath = GetFullPath(newVirPath);
                if (oldPath == "" || newPath == "")
                    return false;

                return FolderDo.Move(oldPath, newPath);
            }
            catch (InnerAppExp errInfo)
            {
                throw errInfo;
            }
            catch (Exception eeee)
            {
                throw new InnerAppExp("FileManage.MoveFolder", eeee, -1);
            }

        }

        /// <summary>
        /// 重命名一个文件夹
        /// </summary>
        /// <param name="oldVirPath"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        public bool RenameFolder(string oldVirPath, string newName)
        {
            try
            {
                if (!_isReady || oldVirPath == "" || newName == "")
                    return false;

                // Rejects names that contain directory parts, such as "a\b".
                if (newName != Path.GetFileName(newName))
                    return false;

                string oldPath = GetFullPath(oldVirPath);
                return FolderDo.Rename( oldPath, newName);
            }
            catch (InnerAppExp errInfo)
            {
                throw errInfo;
            }
            catch (Exception eeee)
            {
                throw new InnerAppExp("FileManage.RenameFolder", eeee, -1);
            }
        }
        /// <summary>
        /// 上传一个文件
        /// </summary>
        /// <param name="srcFullPath">原来文件（物理路径）</param>
        /// <param name="dstVirFolder">要上传到的目录（虚拟路径）</param>
        /// <param name="isUncompress">是否解压缩（指示是否是一个压缩包）</param>
        /// <returns></returns>
        public bool UpLoadFile( string srcFullPath , string dstVirFolder , bool isUncompress )
        {
            try
            {
                if (!base.IsReady || srcFullPath == "" || dstVirFolder == "")
                    return false;

                string dstPath = GetFullPath(dstVirFolder);

                bool isSuccess = false;
                if (isUncompress && rarRg.IsMatch(srcFullPath))
                {
                    isSuccess = Common.Common.UncompressFile(srcFullPath, dstPath);
                    // After unpacking, every subfolder under the target gets ~ap.aspx.
                    Append_AP_Page(dstPath);
                }
                else
                {
                    isSuccess = FileDo.Copy(srcFullPath, dstPath);
                }
                // The uploaded source file is deleted whether or not the copy or unpack succeeded,
                // as long as nothing threw.
                FileDo.Delete(srcFullPath);
                return isSuccess;
            }
            catch (InnerAppExp errInfo)
            {
                throw errInfo;
            }
            catch (Exception eeee)
            {
                throw new InnerAppExp("FileManage.UpLoadFile", eeee, -1);
            }
        }

        private void Append_AP_Page( string fullPath)
        {
            try
            {
                DirectoryInfo firstDir = new DirectoryInfo(fullPath);
                if( firstDir.Exists )
                    _Add_AP_Page(firstDir);
            }
            catch (Exception eeee)
            {
                Todo.DebugOut("FileManage.Append_AP_Page 异常：" + eeee.Message);
            }
        }

        /// <summary>
        /// Recurses through all nested subfolders, adding ~ap.aspx where it is absent.
        /// </summary>
        private void _Add_AP_Page(DirectoryInfo pfo)
        {
            string parPath = "";
            foreach (DirectoryInfo ddd in pfo.GetDirectories())
            {
                parPath = ddd.FullName ;
                if (!FileDo.IsExists(parPath + "\\~ap.aspx"))
                {
                    FileDo.Copy(AppendPartRespPage, parPath);
                }
                _Add_AP_Page(ddd);
            }
        }

        /// <summary>
        /// 删除一个文件
        /// </summary>
        /// <param name="virPath"></param>
        /// <returns></returns>
        public bool DeleteFile(string virPath)
        {
            try
            {
                if (!base.IsReady || virPath == "")
                    return false;

                // A registered page clears its own files. The entry is removed only when that
                // succeeds.
                if ( _pages.ContainsKey(virPath) )
                {
                    if (_pages[virPath].ClearSelf() && _pages.Remove(virPath))
                        return true;
                    return false;
                }

                string fullPath = GetFullPath(virPath);

                return FileDo.Delete(fullPath);                
            }
            catch (InnerAppExp errInfo)
            {
                throw errInfo;
            }
            catch (Exception eeee)
            {
                throw new InnerAppExp("FileManage.DeleteFile", eeee, -1);
            }
        }
        /// <summary>
        /// 复制一个文件
        /// </summary>
        /// <param name="srcVirPath"></param>
        /// <param name="dstVirFolder"></param>
        /// <returns></returns>
        public bool CopyFile(string srcVirPath, string dstVirFolder)
        {
            if (!_isReady || srcVirPath == "" || dstVirFolder == "")
                return false;

            try
            {
                // A registered page is cloned as a page and registered. Any other file is copied
                // under a unique name.
                if (_pages.ContainsKey( srcVirPath ))
                {
                    WebPage srcPage = this[srcVirPath];
                    if (srcPage == null)
                        return false;

                    WebPage dstPage = new WebPage(this);
                    bool isSuccess = dstPage.Clone(srcPage, dstVirFolder);
                    if (!isSuccess)
                        return false;

                    if (!_AppendPage( dstPage ))
                        return false;

                    return true;
                }
                string srcPath, srcFile, srcExte;
                FileDo.GetPath(srcVirPath, out srcPath, out srcFile, out srcExte);

                string srcFullPath = GetFullPath(srcVirPath);
                string dstFullDir = GetFullPath(dstVirFolder);
                if (srcFullPath == "" || dstFullDir == "")
                    return false;
                // UniqueName may change srcFile to avoid a clash in the destination folder.
                string dstFullPath = FileDo.UniqueName( dstFullDir , ref srcFile, srcExte);

                return FileDo.CopyEx(srcFullPath, dstFullPath);               
            }
            catch (InnerAppExp errInfo)
            {
                throw errInfo;
            }
            catch (Exception eeee)
            {
                throw new InnerAppExp("FileManage.CopyFile", eeee, -1);
            }            
        }
        /// <summary>
        /// 移动文件
        /// </summary>
        /// <param name="srcVirPath"></param>
        /// <param name="dstVirFolder"></param>
        /// <returns></returns>
        public bool MoveFile(string srcVirPath, string dstVirFolder)
        {
            if (!base.IsReady || srcVirPath == "" || dstVirFolder == "")
                return false;

            try
            {
                string srcPath, srcFile, srcExte;
                FileDo.GetPath(srcVirPath, out srcPath, out srcFile, out srcExte);
                // The destination is normalized, so a move within the same folder compares equal
                // to srcPath and is reported as success without doing anything.
                FileDo.RegularPath(ref dstVirFolder, true);
                if (srcPath == dstVirFolder)
                    return true;

                string srcFullPath = GetFullPath(srcVirPath);
                string dstFullDir = GetFullPath(dstVirFolder);
                if (srcFullPath == "" || dstFullDir == "")
                    return false;

                WebPage srcPage = this[srcVirPath];
                bool isSuccess;
                if (srcPage != null)
                {
                    isSuccess = srcPage.Move(dstVirFolder);
                    Todo.DebugOut("MoveFile   srcPage.Move=" + isSuccess);
                    if (isSuccess)
                    {
                        // After a successful move, the page is registered again under its new
                        // virtual path.
                        _pages.Remove(srcVirPath);
                        isSuccess = _AppendPage(srcPage);
                        Todo.DebugOut("MoveFile   _AppendPage( srcPage )=" + isSuccess);
                    }

                    return isSuccess;
                }

                string dstFullPath = FileDo.UniqueName( dstFullDir , ref srcFile, srcExte);             
                return FileDo.MoveEx(srcFullPath, dstFullPath);
            }
            catch (InnerAppExp errInfo)
            {
                throw errInfo;
            }
            catch (Exception eeee)
            {
                throw new InnerAppExp("FileManage.MoveFile", eeee, -1);
            }            
        }
        /// <summary>
        /// 重命名一个文件
        /// </summary>
        /// <param name="oldVirPath"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        public bool RenameFile(string oldVirPath, string newName)
        {
            try
            {
                if (!base.IsReady || oldVirPath == "" || newName == "")
                    return false;

                if (newName != Path.GetFileName(newName))
                    return false;

                string oldPath = GetFullPath(oldVirPath);

                string oldFolder, oldFile, oldExte;
                FileDo.GetPath(oldPath, out oldFolder, out oldFile, out oldExte);
                // A name without a dot keeps the old extension; for example, "b" for "a.aspx"
                // becomes "b.aspx".
                if (newName.IndexOf(".") < 0)
                    newName = newName + "." + oldExte;

                // Never overwrites an existing file.
                if (FileDo.IsExists(oldFolder + "\\" + newName))
                    return false;

                if (_pages.ContainsKey(oldVirPath))
                {
                    // For a page, the .define file is renamed first to match the new name, then
                    // the page is reloaded from its new path.
                    _pages.Remove(oldVirPath);
                    string pageRestPath = oldPath + ".define";
                    if (FileDo.IsExists(pageRestPath))
                        FileDo.Rename(pageRestPath, newName + ".define");

                    string newFullPath = FileDo.Rename(oldPath, newName);

                    LoadPage(newFullPath);

                    return true;
                }
                if (FileDo.Rename(oldPath, newName) == "")
                    return false;

                return true;
            }
            catch (InnerAppExp errInfo)
            {
                throw errInfo;
            }
            catch (Exception eeee)
            {
                throw new InnerAppExp("FileManage.RenameFile", eeee, -1);
            }
        }

        /// <summary>
        /// 复制当前站点某页
        /// </summary>
        /// <param name="srcVirPage"></param>
        /// <returns></returns>
        public bool ClonePage(string srcVirPage)
        {
            if (!_isReady || srcVirPage == null)
            {
                return false;
            }
            try
            {
                Todo.DebugOut("FileMange.ClonePage     srcVirPage=" + srcVirPage);

                WebPage srcPage = this[srcVirPage];
                if (srcPage == null)
                    return false;
                Todo.DebugOut("FileMange.ClonePage     srcPage=" + srcPage.ToString() );
                
                // The clone is placed in the same folder as its source.
                string dstFolder = FileDo.GetParentPath(srcVirPage); 
                WebPage dstPage = new WebPage(this);

                bool isOK = dstPage.Clone(srcPage, dstFolder);
                if (!isOK)
                    return false;

                return _AppendPage(dstPage);
            }
            catch (InnerAppExp errInfo)
            {
                throw errInfo;
            }
            catch (Exception eeee)
            {
                throw new InnerAppExp("FileMange.CreateByClone", eeee, -1);
            }
        }

        /// <summary>
        /// 刷新当前站点的某页
        /// </summary>
        /// <param name="srcVirPage"></param>
        /// <returns></returns>
        public bool FreshPage(string srcVirPage)
        {
            if (!_isReady || srcVirPage == null)
            {
                return false;
            }
            try
            {
                Todo.DebugOut("[FileMange.FreshPage] srcVirPage=" + srcVirPage);
                WebPage srcPage = this[srcVirPage];
                if (srcPage == null)
                    return false;

                return srcPage.FreshAllCtrlStyle();
            }
            catch (InnerAppExp errInfo)
            {
                throw errInfo;
            }
            catch (Exception eeee)
            {
                throw new InnerAppExp("FileMange.FreshPage", eeee, -1);
            }
        }

        public bool ConvertToPage(string htmlVirPath)
        {
            if (!_isReady || htmlVirPath == "" )
            {
                return false;
            }
            try
            {
                string fullPath = GetFullPath(htmlVirPath);

                WebPage dstPage = new WebPage(this);
                bool isOK = dstPage.ConvertFromHtml(fullPath );
                if (!isOK)
                    return false;
                

                string virPath = dstPage.AspxVirtualPath.ToLower();

                // An empty virtual path after conversion means the page has no usable location, so
                // it is not registered.
                if (virPath == "")
                    return false;

                _AppendPage(dstPage);
                return true;
            }
            catch (InnerAppExp errInfo)
            {
                throw errInfo;
            }
            catch (Exception eeee)
            {
                throw new InnerAppExp("FileMange.ConvertToPage", eeee, -1);
            }
        }

        /// <summary>
        /// 将一个虚拟路径（物理路径）转换成真实路径
        /// </summary>
        /// <param name="virPath"></param>
        /// <returns></returns>
        public string GetFullPath(string virPath)
        {
            if (_ownerSite == null || virPath == "")
                return "";

            string rootPath = _ownerSite.RootPath;
            if (rootPath == "")
                return "";

            // Accepts either a physical path already under the root or a "~\" path. Anything else
            // yields an empty string.
            FileDo.RegularPath(ref virPath, true);
            string result;
            if (virPath.IndexOf(rootPath) == 0)
            {
                result = virPath;
            }
            else if (virPath.IndexOf("~\\") == 0)
            {
                result = virPath.Replace("~\\", rootPath);
            }
            else
                return "";

            // Resolves ".." segments and rejects results outside the root; for example,
            // "~\..\other" yields an empty string.
            if (!_IsUnderRoot(result, rootPath))
                return "";
            return result;
        }

        /// <summary>
        /// Compares ignoring case and trailing separators. A separator is required after the root,
        /// so root "C:\s\a" does not accept "C:\s\ab".
        /// </summary>
        private static bool _IsUnderRoot(string path, string rootPath)
        {
            try
            {
                string fullRoot = Path.GetFullPath(rootPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                string fullTarget = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                return fullTarget.Equals(fullRoot, StringComparison.OrdinalIgnoreCase)
                    || fullTarget.StartsWith(fullRoot + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string GetVirtualPath(string fullPath)
        {
            if (_ownerSite == null || fullPath == "")
                return "";

            string rootPath = _ownerSite.RootPath;
            if (rootPath == "")
                return "";

            FileDo.RegularPath(ref fullPath, true);
            string virPath = fullPath; 
            // Paths outside the root come back normalized but otherwise unchanged.
            if (fullPath.IndexOf(rootPath) == 0)
            {
                virPath = virPath.Replace(rootPath, "~\\");
            }
            return virPath;
        }
    }
}
