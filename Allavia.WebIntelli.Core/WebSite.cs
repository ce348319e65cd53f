/*
 * Represents one hosted site and drives its lifecycle through a state machine held in State. A new
 * object starts Empty; Load or one of the Create methods moves it through Loading, Creating or
 * Restoring, FreshState settles it to Pause, Backup or an error variant, and Run marks it running.
 * Site attributes live in a record reached through WsdfAccess and keyed by the site name, so most
 * setters write their value back to that record as they assign it, and the name must be set before
 * them. File work goes to a FileManage and database work to a ColumnManage; both are built with a
 * reference to this site and dropped on backup or clear. Physical paths derive from the folder
 * name under a run-sites root that the static constructor reads once.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using System.Web;
using Allavia.Quick;
using Allavia.WebIntelli.Common;
using Allavia.WebIntelli.Data;

namespace Allavia.WebIntelli.Core
{
     /// <summary>
    /// WebSite站点类 - 用于保存一个站点基础数据，对站点内容所有的操作都必须通过站点类实现接口。
    /// </summary>
    /// <remarks>
    /// 1) 目录管理和栏目管理都要指向此站点对象。
    /// 2) 站点对象调用目录管理对象和栏目管理对象即可拥有相关操作能力。
    /// </remarks>
    public class WebSite
    {
        #region 私有属性

        /// <summary>
        /// Stays Null only until the constructor sets Empty; every Load and Create method refuses
        /// to start from any state other than Empty.
        /// </summary>
        private WebSiteState _state = WebSiteState.Null;                //--站点内部状态
        private ColumnManage columns = null;                                            //--栏目管理对象
        private FileManage files = null;                                                 //--文件管理对象

        /// <summary>
        /// Tracked apart from _state: Run sets it and Pause clears it, even when the state itself
        /// is left unchanged.
        /// </summary>
        private bool _isRuning = false;      //--运行状态
        private bool isBackup = false;      //--备份状态

        private string _name= string.Empty;                                            //--站点名称
        private string _title = string.Empty;                                         //--站点别名
        private string _dbName= string.Empty;                                         //--站点使用的数据库别名
        private string _dbConnStr = string.Empty;                                 //--站点使用数据库链接字符串
        private string folderName = string.Empty;                               //--站点的物理目录名
        private string _rootPath=string.Empty;                                       //--站点物理目录根路径
        private string _appDataPath= string.Empty;                               //--站点物理目录的数据路径
        private string _csdfFile= string.Empty;                                       //--站点内容源定义文件
        private string _partsPath = string.Empty;                                       //--站点物理目录的子项目路径
        private string _binPath = string.Empty;                                       //--站点物理目录的子项目路径
        private string _backupFile= string.Empty;                                  //--站点备份文件路径
        private string publishFile = string.Empty;                                       //--站点发布文件路径
        private string _vdName = string.Empty;                                 //--站点的虚拟目录名
        private string _iisDomain = string.Empty;                             //--站点所在IIS主机域名
        /// <summary>
        /// Base template name; the Template setter writes it to the site record.
        /// </summary>
        private string template=string.Empty;

        #endregion

        #region 公有属性

        /// <summary>
        /// These roots are shared by every instance and are concatenated directly with folder and
        /// file names to build paths.
        /// </summary>
        private static string _RunSitesRootPath = string.Empty;
        private static string _BackupSitesRootPath = string.Empty;
        private static string _SiteTemplatePackagePath = string.Empty;
        private static string _TemporaryPath = string.Empty;
        private static string _DownloadPath = string.Empty;
        /// <summary>
        /// Matches the literal token $_DbName_$ in the shared site connection string, ignoring
        /// case; DbName replaces it with the database alias.
        /// </summary>
        private static Regex _rgDdbName =new Regex("\\$_DbName_\\$",RegexOptions.IgnoreCase);

        static WebSite()
        {
            // Runs once per application domain before the first WebSite is used, so a changed path
            // setting is seen only after a restart.
            _RunSitesRootPath = Common.Common.GetPath("RunSitesRootPath");
            _BackupSitesRootPath = Common.Common.GetPath("BackupSitesRootPath");
            _SiteTemplatePackagePath = Common.Common.GetPath("SiteTemplatePackagePath");
            _TemporaryPath = Common.Common.GetPath("TemporaryPath");
            _DownloadPath = Common.Common.GetPath("DownloadPath");
        }

        /// <summary>
        /// 站点状态
        /// </summary>
        public WebSiteState State
        {
            get 
            {
                return _state; 
            }
            private set
            {
                _state = value;
            }
        }

        /// <summary>
        /// 栏目管理对象
        /// </summary>
        public ColumnManage Columns
        {
            get { return columns; }
        }

        /// <summary>
        /// 文件管理对象
        /// </summary>
        public FileManage Files
        {
            get { return files; }
        }

        /// <summary>
        /// 站点的允许状态
        /// </summary>
        public bool IsRuning
        {
            get { return _isRuning; }
        }

        /// <summary>
        /// 站点否为备份状态
        /// </summary>
        public bool IsBackup
        {
            get { return isBackup; }
        }

        /// <summary>
        /// 站点名称
        /// </summary>
        public string Name
        {
            get { return _name; }
            private set
            {
                _name = value;
            }
        }

        /// <summary>
        /// 站点别名
        /// </summary>
        public string Title
        {
            get { return _title; }
            // Persists under _name, so _name must already hold the site name; Load and the Create
            // methods set it first for this reason.
            set
            {
                Todo.DebugOut("Title value is " + value);
                if (value == null || value=="")
                {
                    // An empty value never clears an existing title; it only fills a blank title
                    // with the site name. For example, with name shop and no stored title, setting
                    // "" makes the title shop and stores it.
                    if (_title == "")
                    {
                        _title = _name;
                        Todo.DebugOut("Title = name "+_name);
                        WsdfAccess.SetSiteAttr(_name, "title", _name);
                    }
                }
                else
                {
                    _title = value;
                    Todo.DebugOut("Title = value " + _name);
                    WsdfAccess.SetSiteAttr(_name, "title", value);
                }
            }
        }

        /// <summary>
        /// 站点数据库别名
        /// </summary>
        public string DbName
        {
            get { return _dbName; }
            internal set
            {
                // An empty alias is ignored, leaving both the alias and the connection string
                // unchanged.
                if (value == "") return;
                _dbName = value;
                WsdfAccess.SetSiteAttr(_name, "dbName", _dbName);
                string connStr=Common.Common.SiteConnectionString;
                // Only the first match is replaced: a template holding $_DbName_$ once yields the
                // same text with that token swapped for the alias, for example shop.
                _dbConnStr = _rgDdbName.Replace(connStr,_dbName,1);
            }
        }

        /// <summary>
        /// 站点数据库连接字符串
        /// </summary>
        public string DbConnStr
        {
            get { return _dbConnStr; }
        }

        /// <summary>
        /// 站点目录名称
        /// </summary>
        public string FolderName
        {
            get { return folderName; }
            internal set
            {
                // Null leaves every path unchanged; an empty name or a folder that does not exist
                // makes the run-sites root itself the site root.
                if (value == null) return;
                string tempRootPath = _RunSitesRootPath + value + "\\";
                if (value == "" || !FolderDo.IsExists(tempRootPath))
                {
                    tempRootPath=_RunSitesRootPath;
                }
                // The given name is stored and persisted even when the paths fall back to the
                // root. For example, a root R and an existing folder shop give R + shop\, R +
                // shop\App_Data\, R + shop\~parts\ and R + shop\bin\.
                folderName = value;
                WsdfAccess.SetSiteAttr(_name, "folderName", folderName);
                _rootPath = tempRootPath;
                _appDataPath = tempRootPath+ "App_Data\\";
                _csdfFile = tempRootPath+ "App_Data\\ContentSource.define";
                _partsPath = tempRootPath+ "~parts\\";
                _binPath = tempRootPath+ "bin\\";
            }
        }
        
        /// <summary>
        /// 站点物理目录根路径
        /// </summary>
        public string RootPath
        {
            get { return _rootPath; }
        }

        /// <summary>
        /// 物理目录数据路径
        /// </summary>
        public string AppDataPath
        {
            get { return _appDataPath; }
        }

        /// <summary>
        /// 物理目录内容源定义文件
        /// </summary>
        public string CsdfFile
        {
            get { return _csdfFile; }
        }

        /// <summary>
        /// 物理目录子项目路径
        /// </summary>
        public string PartsPath
        {
            get { return _partsPath; }
        }

        /// <summary>
        /// 物理目录组件路径
        /// </summary>
        public string BinPath
        {
            get { return _binPath; }
        }

        /// <summary>
        /// 站点备份文件路径
        /// </summary>
        public string BackupFile
        {
            get { return _backupFile; }
            internal set
            {
                // A path is accepted only if the file already exists; accepting it also marks the
                // stored file state as backup, which Load reads back.
                if (value == "" || !FileDo.IsExists(value)) return;
                _backupFile = value;
                WsdfAccess.SetSiteAttr(_name, "backupFile", _backupFile);
                WsdfAccess.SetSiteAttr(_name, "fileState", "backup");
            }
        }

        /// <summary>
        /// 发布文件的路径
        /// </summary>
        public string PublishFile
        {
            get
            { 
                // Only a path containing "download" in any case yields a value; otherwise the
                // getter returns "".
                if(publishFile==""||publishFile.ToLower().LastIndexOf("download")<0)
                    return "";
                // Keeps the text from the last "download" onward and regularizes it. For example,
                // X\Download\PublishFiles\a.rar becomes Download\PublishFiles\a.rar; the trimmed
                // form is also written back into the field.
                publishFile = publishFile.Substring(publishFile.ToLower().LastIndexOf("download"));
                FileDo.RegularPath(ref publishFile, false);
                Todo.DebugOut("[WebSite.PublishFile get] 2 publishFile=" + publishFile);
                return publishFile;
            }
            set
            {
                // The full path is stored and persisted as given; trimming happens only when it is
                // read.
                publishFile = value;
                WsdfAccess.SetSiteAttr(_name, "publishFile", publishFile);
            }
        }

        /// <summary>
        /// 站点虚拟目录名
        /// </summary>
        public string VdName
        {
            get { return _vdName; }
            set
            {
                Todo.DebugOut("vdName value is null");
                // Null or empty is ignored, so an existing virtual directory name is never cleared
                // through this setter.
                if (value != null && value != "")
                {
                    _vdName = value;
                    WsdfAccess.SetSiteAttr(_name, "vdName", value);
                }
                Todo.DebugOut("vdName value is " + value);
            }
        }

        /// <summary>
        /// 站点IIS主机域名
        /// </summary>
        public string IISDomain
        {
            get { return _iisDomain; }
            // Kept only in memory: unlike the other setters, this one writes nothing to the site
            // record.
            set { _iisDomain = value;}
        }

        /// <summary>
        /// 站点完整URL
        /// </summary>
        public string FullUrl
        {
            get
            {
                // Returns an address only while the site is running and both the domain and the
                // virtual directory name are known. Otherwise it returns "". A site whose folder
                // is the run-sites root itself (DefaultSite) is served at the domain's root.
                if (_iisDomain == "" || _state != WebSiteState.Runing)
                    return "";
                if (folderName == "")
                    return "http://" + _iisDomain + "/";
                if (_vdName == "")
                    return "";
                return "http://" + _iisDomain + "/" + _vdName + "/";
            }
        }

        /// <summary>
        /// 站点基础模版
        /// </summary>
        public string Template
        {
            get
            {
                return template;
            }
            internal set
            {
                // An empty name is ignored, so the stored template cannot be blanked through this
                // setter.
                if (value != "")
                {
                    template = value;
                    WsdfAccess.SetSiteAttr(_name, "template", template);
                }
            }
        }
        #endregion

        /// <summary>
        /// 创建WebSite 类
        /// </summary>
        /// <param name="domain"></param>
        public WebSite(string domain)
        {
            Todo.DebugOut("StrucWebSite start");
            // Empty is the only state from which Load and the Create methods may proceed.
            State = WebSiteState.Empty;
            _iisDomain = domain;
            Todo.DebugOut("StrucWebSite start");
        }

        /// <summary>
        /// 加载一个站点
        /// </summary>
        /// <param name="siteName"></param>
        /// <remarks>
        /// 1) 读取对象属性数据。
        /// 2) 检测状态是否正常，若否，则尝试修复。
        /// 3) 若备份状态，只能加载数据，无法有其它操作。
        /// </remarks>
        public void Load(string siteName)
        {
            Todo.DebugOut("LoadSite  start");
            bool isNodeOk=false;
            bool isBackupOK=false;
            try
            {
                // The guard throws inside the try, so it leaves through the InnerAppExp handler
                // with the state untouched.
                if (_state != WebSiteState.Empty)
                    throw new InnerAppExp("","类状态错误，禁止加载站点",-1);
                
                // From here an exception leaves the state at whatever step it reached, such as
                // Loading.
                State = WebSiteState.Loading;

                StringDictionary attrs = WsdfAccess.GetSiteAttrs(siteName);
                // The record must exist and carry the same name; otherwise loading stops before
                // any attribute is applied.
                if (attrs == null || attrs["name"] != siteName)
                    throw new InnerAppExp("","站点“" + siteName + "”数据读取失败",-1);
                isNodeOk = true;
                // Set before the property assignments below, because each of them persists its
                // value under _name.
                _name = siteName;
                // Going through the setters rather than the fields also writes values back to the
                // record, for example filling a blank title with the name.
                Title = DataDo.Get("title",attrs);
                VdName = DataDo.Get("vdName",attrs);
                PublishFile = DataDo.Get("publishFile",attrs);
                FolderName = DataDo.Get("folderName",attrs);
                DbName = DataDo.Get("dbName",attrs);
                if (DataDo.Get("fileState",attrs).ToLower() == "backup")
                    isBackup = true;

                // A backed-up site gets no file or column manager; only an existing archive on
                // disk counts as a good backup.
                if (isBackup)
                {
                    string bkFile=DataDo.Get("backupFile",attrs);
                    if(bkFile!="" && FileDo.IsExists(bkFile))
                    {
                        _backupFile = bkFile;
                        isBackupOK=true;
                    }
                }
                else
                {
                    //--建立文件管理对象
                    Todo.DebugOut("this is " + this);
                    files = new FileManage(this);
                    files.LoadToSelf();

                    //--建立栏目管理对象
                    columns = new ColumnManage(this);
                    columns.LoadToSelf();
                }

                // isNodeOk is always true here, because a failed read throws earlier; FreshState
                // then sets Backup or BackupWithError, or Pause or PauseWithError.
                FreshState(isNodeOk, isBackupOK);
                // Run is skipped for a backed-up site, which keeps its Backup state; otherwise the
                // site ends Runing even if FreshState chose PauseWithError.
                if (!isBackup)
                    Run();
                Todo.DebugOut("LoadSite  end");
            }
            catch (InnerAppExp e)
            {
                throw e;
            }
            catch (Exception e)
            {
                // Any other exception is wrapped in InnerAppExp, so callers see a single exception
                // type.
                throw new InnerAppExp("","未知异常：" + e.Message,-1);
            }
        }

        /// <summary>
        /// 创建一个默认的站点
        /// </summary>
        public void CreateBaseSite(string newName, string newTitle)
        {
            Todo.DebugOut("CreateBaseSite in");
            try
            {
                if (_state != WebSiteState.Empty)
                    throw new InnerAppExp("","类状态错误，禁止创建站点",-1);

                Todo.DebugOut("CreateBaseSite a");
                State = WebSiteState.Creating;
                // _CreateNode may return an adjusted name when the requested one is taken, so
                // later steps read Name rather than newName.
                Name = _CreateNode(newName);

                Todo.DebugOut("CreateBaseSite  newTitle=" + newTitle);
                Title = newTitle;
                Todo.DebugOut("CreateBaseSite   Title is " + Title);

                // The virtual directory takes the site name, which may be the adjusted one.
                VdName = _name;
                Todo.DebugOut("CreateBaseSite   " + VdName + " =" + _name);
                Todo.DebugOut("VdName is " + VdName);
                
                Todo.DebugOut("this is " + this);

                // The managers are built only after the name and title exist, because they receive
                // this site and may read its properties.
                files = new FileManage(this);

                Todo.DebugOut("CreateBaseSite c");
                files.Create();

                Todo.DebugOut("CreateBaseSite d");
                columns = new ColumnManage(this);

                Todo.DebugOut("CreateBaseSite e");
                columns.Create();

                Todo.DebugOut("CreateBaseSite f");
                // The state is still Creating, so FreshState checks the managers' readiness and
                // records the file state as normal.
                FreshState();

                Todo.DebugOut("CreateBaseSite g");
                Run();

                Todo.DebugOut("CreateBaseSite h");
            }
            catch (InnerAppExp e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new InnerAppExp("",e,-1);
            }
        }

        /// <summary>
        /// 按模板创建一个站点的内容
        /// </summary>
        /// <param name="newName"></param>
        /// <param name="newTitle"></param>
        /// <param name="tempName"></param>
        public void CreateSiteByTemplate(string newName, string newTitle, string tempName)
        {
            Todo.DebugOut("WebSite.CreateSiteByTemplate    按 模板 创建站点 开始");
            try
            {
                if (_state != WebSiteState.Empty)
                    throw new InnerAppExp("", "类状态错误，禁止创建站点", -1);
                // The package is the template name plus .rar in the template root, for example
                // T\basic.rar for a root T.
                string tempPackage = _SiteTemplatePackagePath + tempName + ".rar";
                // Rejects an empty name and any name that resolves outside the template root, such
                // as ..\other, before the state changes, so the object stays Empty and can be
                // reused.
                if (string.IsNullOrEmpty(tempName) || !IsInsideFolder(_SiteTemplatePackagePath, tempPackage))
                    throw new InnerAppExp("", "模板名称错误，禁止创建站点", -1);
                Todo.DebugOut("WebSite.CreateSiteByTemplate    tempPackage=" + tempPackage);
                State = WebSiteState.Creating;

                Todo.DebugOut("WebSite.CreateSiteByTemplate    准备基础参数");
                Name = _CreateNode(newName);
                Todo.DebugOut("WebSite.CreateSiteByTemplate    Name=" + Name);
                Title = newTitle;
                Todo.DebugOut("WebSite.CreateSiteByTemplate    Title=" + Title);
                VdName = Name;
                Todo.DebugOut("WebSite.CreateSiteByTemplate    VdName=" + VdName);

                files = new FileManage(this);
                // Files are set up with CreateDirectly rather than Create, then filled from the
                // template package.
                files.CreateDirectly();
                Todo.DebugOut("WebSite.CreateSiteByTemplate    复制 SiteMake 待测试");
                #region 建立物理站点目录

                // Restoring is one of the states FreshState acts on, so the later FreshState call
                // still evaluates readiness.
                State = WebSiteState.Restoring;
                files.RestoreToSelfDirectly(tempPackage);
                #endregion
                #region 建立数据

                Todo.DebugOut("WebSite.CreateSiteByTemplate    加载 文件 管理对象  OK!");

                //--建立栏目管理对象
                columns = new ColumnManage(this);
                // Rebuilds the database from the restored App_Data folder, so this must follow the
                // file restore.
                columns.RestoreToSelf(Name, AppDataPath);
                Todo.DebugOut("WebSite.CreateSiteByTemplate    加载 栏目 管理对象  OK!");
                #endregion
                // Cleared before FreshState so it takes the normal branch and records the file
                // state as normal.
                isBackup = false;
                FreshState();
                Run();
            }
            catch (InnerAppExp e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new InnerAppExp("WebSite.CreateSiteByTemplate", e, -1);
            }
            // Reached only on success; both handlers rethrow.
            Todo.DebugOut("WebSite.CreateSiteByTemplate    按 模板 创建站点 结束");
        }

        /// <summary>
        /// 通过上传的站点包创建一个站点
        /// </summary>
        public void CreateSiteByUpload(string newName, string newTitle, string uploadPath)
        {
            try
            {
                if (_state != WebSiteState.Empty)
                    throw new InnerAppExp("", "类状态错误，禁止创建站点", -1);

                State = WebSiteState.Creating;
                Name=_CreateNode(newName);
                Title = newTitle;
                VdName = _name;

                //--建立文件管理对象
                files = new FileManage(this);
                files.Create();
                // The uploaded package is applied only after Create has prepared the site's files.
                files.Upload(uploadPath);

                //--建立栏目管理对象
                columns = new ColumnManage(this);
                columns.Create();

                FreshState();
                Run();
            }
            catch (InnerAppExp e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new InnerAppExp("",e,-1);
            }
        }

        /// <summary>
        /// 创建一个站点记录
        /// </summary>
        /// <param name="newName"></param>
        /// <returns></returns>
        private string _CreateNode(string newName)
        {
            string num = newName;
            int i = 0;
            Todo.DebugOut("_CreateNode" + num);
            while (i < 30)
            {
                if (WsdfAccess.CreateSiteNode(num))
                {
                    break;
                }
                num = Todo.AdjustName(num);
                i += 1;
            }
            Todo.DebugOut("_CreateNode" + num);
            // The name returned is the last one tried, which is what callers store as the site
            // name.
            return num;
        }

        /// <summary>
        /// 暂停站点
        /// </summary>
        public void Pause()
        {
            // Already paused: only the running flag is cleared, and the virtual directory check is
            // skipped.
            if (_state == WebSiteState.Pause)
            {
                _isRuning = false;
            }
            else
            {
                try
                {
                    // Cleared before the state check, so even a rejected call leaves IsRuning
                    // false.
                    _isRuning = false;

                    if (_state == WebSiteState.Backup)
                        throw new InnerAppExp("WebSite.Pause", "对象状态错误：" + _state.ToString() + "，禁止暂停站点。",-1);
                    // A missing virtual directory name is filled from the site name; both missing
                    // is an error.
                    if (VdName.Equals(string.Empty))
                    {
                        if (_name.Equals(string.Empty))
                            throw new InnerAppExp("WebSite.Pause", "对象参数错误 VdName 和 Name 都为空，无法暂停站点。",-1);
                        else
                            VdName = _name;
                    }
                    State = WebSiteState.Pause;
                }
                catch (InnerAppExp e)
                {
                    throw e;
                }
                catch (Exception e)
                {
                    throw new InnerAppExp("WebSite.Pause", e,-1);
                }
            }
        }

        /// <summary>
        /// 运行站点
        /// </summary>
        public void Run()
        {
            // No precondition on the current state: any state, Backup included, becomes Runing;
            // Load checks isBackup before calling this.
            if (_state == WebSiteState.Runing)
            {
                _isRuning = true;
            }
            else
            {
                try
                {
                    _isRuning = true;
                    State = WebSiteState.Runing;
                }
                catch (InnerAppExp e)
                {
                    throw e;
                }
                catch (Exception e)
                {
                    throw new InnerAppExp("WebSite.Run", "未知异常：" + e.Message,-1);
                }
            }
        }

        /// <summary>
        /// 修复站点
        /// </summary>
        public void Repair()
        {
            try
            {

            }
            catch (InnerAppExp e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new InnerAppExp("WebSite.Repair", "未知异常：" + e.Message,-1);
            }
        }

        /// <summary>
        /// 发布站点
        /// </summary>
        public void Publish()
        {
            try
            {
                // Works on a copy in a unique temporary folder, so the live site's files are never
                // altered.
                string tmpPath = _TemporaryPath +Todo.UniqueValue;
                string tmpRootPath = tmpPath + "\\" + folderName + "\\";
                FolderDo.Copy(RootPath, tmpRootPath);
                string tmpAppDataPath = tmpRootPath + "App_Data\\"; ;
                // The live database files are removed from the copy; the package carries a backup
                // file made by the column manager instead.
                FileDo.SureInexists(tmpAppDataPath + DbName + ".mdf");
                FileDo.SureInexists(tmpAppDataPath + DbName + "_log.mdf");
                // Needs a column manager, so a backed-up site cannot publish; the resulting
                // NullReferenceException is wrapped by the handler below.
                columns.BackupToFile(tmpAppDataPath + DbName + ".bak");
                // Configured paths, relative to the site root, are deleted from the copy before
                // compression.
                string[] uds = Common.Common.GetUnpublishFiles();
                string tmpPath2;
                if (uds != null)
                    foreach (string ud in uds)
                    {
                        tmpPath2 = tmpRootPath + ud;
                        FileDo.SureInexists(tmpPath2);
                    }
                // This local shadows the field of the same name; the name pattern is site name,
                // underscore, yyMMdd-HHmm, so two publishes within the same minute produce the
                // same file name.
                string publishFile=_DownloadPath+ "PublishFiles\\" + _name + "_" + System.DateTime.Now.ToString("yyMMdd-HHmm") + ".rar";
                FolderDo.SureExists(_DownloadPath);
                FolderDo.SureExists(_DownloadPath+"PublishFiles");
                Common.Common.CompressFolder(tmpRootPath, publishFile);
                // The previous package is removed only after the new archive has been written;
                // the new one is kept in the site record.
                FileDo.SureInexists(this.publishFile);
                this.PublishFile = publishFile;
            }
            catch (InnerAppExp e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new InnerAppExp("WebSite.Publish",e,-1);
            }
        }

        /// <summary>
        /// 清除站点的所有数据和备份文件
        /// </summary>
        public void ClearSelf()
        {
            // A backed-up site has only its archive to remove; a live one is paused and its
            // database and files are cleared through the managers.
            if (isBackup)
            {
                FileDo.SureInexists(_backupFile);
            }
            else
            {
                Pause();
                columns.ClearSelf();
                files.ClearSelf();
            }
            // The record goes last, after the data it describes has been removed.
            WsdfAccess.DeleteSiteNode(_name);
            // Returning to Empty lets Load or a Create method be called again on this object.
            State = WebSiteState.Empty;
            columns = null;
            files = null;
        }

        /// <summary>
        /// 克隆一个站点
        /// </summary>
        /// <param name="newName"></param>
        /// <param name="domain"></param>
        /// <returns></returns>
        public WebSite Clone(string newName, string newTitle, string domain)
        {
            Todo.DebugOut("Clone Start");
            // Only a loaded live site, running or paused, can be cloned; any other state returns
            // null without creating anything.
            if(_state != WebSiteState.Runing && _state!=WebSiteState.Pause)
                return null;

            //--创建一个websit对象
            WebSite newSite = new WebSite(domain);
            // Cloning is one of the states FreshState acts on, so the clone's readiness is
            // evaluated at the end.
            newSite.State = WebSiteState.Cloning;
            
            //--创建基础属性
            newSite._name = _CreateNode(newName);
            newSite.Title = newTitle;
            newSite.VdName = newSite._name;

            //--建立文件管理对象
            newSite.files = new FileManage(newSite);
            // Copies this site's root folder into the new site.
            newSite.files.CloneToSelf(RootPath);

            //--建立栏目管理对象
            string bkFile = newSite.AppDataPath + "Db.bak";
            columns.BackupToFile(bkFile);
            // No file after the backup means the clone stops here with an InnerAppExp; this method
            // has no try block, so its exceptions reach the caller unwrapped.
            if (bkFile == "" || !FileDo.IsExists(bkFile))
                throw new InnerAppExp("","",-1);
            newSite.columns = new ColumnManage(newSite);
            // The alias must be set before the restore so the new database, and its connection
            // string, take the new site's name.
            newSite.DbName = newSite._name;
            newSite.columns.RestoreToSelf(newSite._name, bkFile);
            FileDo.SureInexists(bkFile);

            newSite.FreshState();
            newSite.Run();

            return newSite;
        }
        
        /// <summary>
        /// 备份一个站点
        /// </summary>
        public void Backup()
        {
            try
            {
                // Pausing first means a site already in Backup state throws here, which the
                // handler below catches.
                Pause();
                if (columns != null)
                {
                    columns.BackupSelf();
                }
                // The archive is named after the folder and placed in the backup root, which is
                // created if needed.
                string bkFile = _BackupSitesRootPath + folderName + ".rar";
                FolderDo.SureExists(_BackupSitesRootPath);
                string rootPath = RootPath;
                Common.Common.CompressFolder(rootPath,bkFile);
                // The setter records the path and marks the file state as backup only if the
                // archive now exists.
                BackupFile = bkFile;
                State = WebSiteState.Backup;
                isBackup = true;
                // Clearing the domain makes FullUrl return "" while the site is in backup.
                _iisDomain=string.Empty;
                columns = null;
                files = null;
                // The live folder is deleted only after the archive is written and the state
                // updated.
                FolderDo.SureInexists(rootPath);
            }
            catch(Exception e)
            {
                FolderDo.Delete(BackupFile);
                throw new InnerAppExp("WebSite.Backup",e.Message,-1);
            }
       }

        /// <summary>
        /// 还原站点：目前只支持还原到原文件路径
        /// </summary>
        public void Restore()
        {
            try
            {
                // Only a site in Backup state can be restored; the archive path comes from
                // BackupFile.
                if (_state != WebSiteState.Backup)
                    throw new InnerAppExp("","类状态错误，禁止还原站点",-1);
                State = WebSiteState.Restoring;

                files = new FileManage(this);
                files.RestoreToSelf(BackupFile);

                //--建立栏目管理对象
                columns = new ColumnManage(this);
                // Rebuilds the database from the restored App_Data folder, so this must follow the
                // file restore.
                columns.RestoreToSelf(_name, AppDataPath);
                // The archive is removed once both files and database are back.
                FileDo.SureInexists(BackupFile);
                // Cleared before FreshState so the normal branch runs and writes fileState normal.
                isBackup = false;
                FreshState();
                Run();
            }
            catch (InnerAppExp e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new InnerAppExp("",e,-1);
            }
        }

        /// <summary>
        /// Builds a JavaScript object literal with unquoted keys and single-quoted values, not
        /// strict JSON. The state is the enum's numeric value, and the counts stay empty when the
        /// managers are absent, as in backup.
        /// </summary>
        public string GetJsonHalfMsg()
        {
            string json = string.Empty;
            string pageCount=string.Empty;
            string columnCount = string.Empty;
            if (files != null)
                pageCount = files.Count.ToString();
            if(columns != null)
                columnCount = columns.Count.ToString();
            // The title passes through HttpUtility.JavaScriptStringEncode so its quotes and
            // control characters cannot break the literal.
            json = "{name:'" + _name + "',title:'" + HttpUtility.JavaScriptStringEncode(_title)
                + "',state:'" + (int)_state + "',fullUrl:'" + FullUrl
                + "',pageCount:'" + pageCount + "',columnCount:'" + columnCount + "'}";
            return json;
        }

        /// <summary>
        /// Extends the short form with database, template, backup and publish fields; dbFileSize
        /// and allFileSize are always empty.
        /// </summary>
        public string GetJsonFullMsg()
        {
            string json = string.Empty;
            string pageCount = string.Empty;
            string columnCount = string.Empty;
            string dbName = string.Empty;
            if (files == null)
                pageCount = "";
            else
                pageCount = files.Count.ToString();

            if (columns == null)
                columnCount = "";
            else
            {
                columnCount = columns.Count.ToString();
                // The database name shown comes from the column manager, not the _dbName field, so
                // it is empty whenever there is no manager.
                dbName = columns.DbName;
            }
            json = "{name:'" + _name + "',title:'" + HttpUtility.JavaScriptStringEncode(_title)
                + "',state:'" + (int)_state + "',fullUrl:'" + FullUrl
                + "',pageCount:'" + pageCount + "',columnCount:'" + columnCount + "',dbName:'" + dbName
                + "',dbFileSize:'',allFileSize:'',template:'" + template 
                + "',backupFile:'" +_backupFile 
                +"',publishFile:'"+PublishFile+ "'}";
            return json;
        }

        /// <summary>
        /// Settles a transitional state (Creating, Loading, Restoring or Cloning) into a resting
        /// one and records the file state; in any other state it changes nothing unless isNodeOk is
        /// false.
        /// </summary>
        private void FreshState(bool isNodeOk, bool isBackupOK)
        {
            if (!isNodeOk)
            {
                State = WebSiteState.Empty;
                return;
            }
            if (_state == WebSiteState.Creating || _state == WebSiteState.Loading || _state == WebSiteState.Restoring || _state == WebSiteState.Cloning)
            {
                string fs = "";
                if(isBackup)
                {
                    if (isBackupOK)
                        State = WebSiteState.Backup;
                    else
                        State = WebSiteState.BackupWithError;
                    fs = "backup";
                }
                else
                {
                    // The normal branch needs both managers to exist; Pause is chosen only when
                    // both report ready.
                    if (files.IsReady && columns.IsReady)
                        State = WebSiteState.Pause;
                    else
                        State = WebSiteState.PauseWithError;
                    fs = "normal";
                }
                // Keeps the stored file state in step with the branch taken, so the next Load
                // picks the same branch.
                WsdfAccess.SetSiteAttr(_name, "fileState", fs);
            }
        }

        /// <summary>
        /// Used by the create, restore and clone paths, which reach it only after the node exists
        /// and with isBackup false.
        /// </summary>
        private void FreshState()
        {
            FreshState(true, true);
        }

        /// <summary>
        /// Checks that a path resolves inside a base folder after normalizing both with
        /// Path.GetFullPath, so .. segments cannot escape it.
        /// </summary>
        private static bool IsInsideFolder(string basePath, string path)
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            // A trailing separator is kept on the base so a sibling folder whose name starts the
            // same way does not pass. For example, base T\ accepts T\a.rar but not TX\a.rar.
            if (string.IsNullOrEmpty(basePath) || basePath.EndsWith("\\") || basePath.EndsWith("/"))
            {
                if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    baseFull += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(path);
            // The comparison ignores case, matching Windows paths; an empty base resolves to the
            // current directory.
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }
    }
}
