using System;
using System.Collections.Generic;
using System.Data;
using Allavia.Quick;
using Allavia.WebIntelli.Common;

namespace Allavia.WebIntelli.Core
{
    /// <summary>
    /// Content sections (columns) of one site, keyed by full column path and backed by the site's
    /// database through CsdfAccess.
    /// </summary>
    public class ColumnManage : GenericBaseClass
    {
        private WebSite site = null;
        private Dictionary<string, Column> columns = new Dictionary<string, Column>();
        private CsdfAccess csAccess = null;

        public WebSite ParentSite
        {
            get
            {
                return site;
            }
        }

        /// <summary>
        /// An unknown name yields null and a debug line instead of a KeyNotFoundException.
        /// </summary>
        public Column this[string columnName]
        {
            get
            {
                try
                {
                    return columns[columnName];
                }
                catch (Exception eee)
                {
                    Todo.DebugOut("没有找到 '" + columnName + "' 栏目对象，异常：" + eee.Message);
                    return null;
                }
            }
        }

        public int Count
        {
            get 
            {
                return columns.Count;
            }
        }

        internal CsdfAccess CsAccess
        {
            get
            {
                return csAccess;
            }
        }

        internal string DbName
        {
            get
            {
                // Empty when no parent site is set.
                if (site == null)
                    return "";
                else
                    return site.DbName;
            }
        }

        internal ColumnManage( WebSite pSite )
        {
            site = pSite;
        }

        /// <summary>
        /// 创建一个基于栏目的站点
        /// </summary>
        internal void Create()
        {

            // Valid only once, and only while the parent site is in Creating state. A second call
            // or any other state throws.
            if (_isReady || site == null || site.State != WebSiteState.Creating )
            {
                throw new InnerAppExp("", "", -1);
            }

            csAccess = new CsdfAccess(this);
            csAccess.Create();                        

            _isReady = true;
        }

        internal void LoadToSelf()
        {
            // Loading requires Loading state on a site that is not a backup.
            if (_isReady || site == null || site.State != WebSiteState.Loading || site.IsBackup )
            {
                throw new InnerAppExp("", "参数错误", -1);
            }

            csAccess = new CsdfAccess(this);
            csAccess.LoadToSelf();
            // If the database access did not become ready, no columns are listed and the manager
            // stays not ready.
            if (!csAccess.IsReady)
                return;
            LoadList();

        } // LoadToSelf

        internal void RestoreToSelf( string dbName , string bakFile)
        {
            // Shared by restore and clone. Both require a non-empty database name.
            if (_isReady || dbName == "" || site == null || (site.State != WebSiteState.Restoring && site.State!= WebSiteState.Cloning))
            {
                throw new InnerAppExp("", "参数错误，无法构造 ColumnManage 对象", -1);
            }

            string srcMDFfile = site.AppDataPath + dbName + ".mdf"; 
            string srcLDFfile = site.AppDataPath + dbName + "_log.ldf";
            // Database files with the target name are made absent before restoring into that name.
            FileDo.SureInexists( srcMDFfile );
            FileDo.SureInexists( srcLDFfile );

            csAccess = new CsdfAccess( this );
            csAccess.RestoreToSelf( dbName );

            if (!csAccess.IsReady)
                return;
            
            LoadList();
        }

        internal void BackupSelf()
        {
            try
            {
                // Uses a fresh access object. The backup goes to Db.bak in the site's data folder
                // before the database is detached.
                csAccess = new CsdfAccess(this);
                csAccess.BackupDb(site.AppDataPath + "Db.bak");
                csAccess.DetachDb();
            }
            catch (Exception eeeee)
            {
                throw new InnerAppExp("ColumnManage.AttachDb", "分失败，原因：" + eeeee.Message, -1);
            }
        }

        internal void BackupToFile(string dstFile)
        {
            try
            {
                // Depends on csAccess having been set by Create, LoadToSelf, RestoreToSelf or
                // BackupSelf.
                csAccess.BackupDb( dstFile );
            }
            catch (Exception eeeee)
            {
                throw new InnerAppExp("ColumnManage.AttachDb", "分库失败，原因：" + eeeee.Message, -1);
            }
        }

        /// <summary>
        /// 加载本站点的所有栏目列表 并对每个栏目加载栏目基本信息（栏目名称，栏目路径，列名等）
        /// </summary>
        internal string[] LoadList()
        {
            // Runs once, and later calls return null. Empty paths are skipped. A duplicate path
            // makes Dictionary.Add throw before that column loads.
            if (!_isReady)
            {
                string[] tempFullPath = csAccess.ListColumns();
                if (tempFullPath != null)
                {
                    Column tempColumn;
                    foreach (string thisFullPath in tempFullPath)
                    {
                        if (thisFullPath == "")
                            continue;

                        tempColumn = new Column(this);
                        // Registered before Load, so if Load throws, the entry stays in the
                        // dictionary.
                        columns.Add(thisFullPath, tempColumn);

                        tempColumn.Load(thisFullPath);
                    }
                }
                _isReady = true;
                return tempFullPath;
            }
            return null;
        }

        /// <summary>
        /// 加载指定栏目
        /// </summary>
        /// <param name="colName"></param>
        /// <returns></returns>
        public bool LoadColumn(string colName)
        {
            // Only known columns are reloaded. Otherwise returns false.
            if (!columns.ContainsKey( colName ))
                return false;

            columns[colName].Load(colName);
            return true;
        }


        /// <summary>
        /// 在此site中去除自己所有的资源
        /// </summary>
        internal void ClearSelf()
        {
            csAccess.DetachDb();
        }

        public bool CreateColumnSet( string path , string name , string title)
        {
            return csAccess.CreateColumnSet( path , name , title );
        }

        public bool RenameColumnSet( string path , string newName )
        {
            return csAccess.RenameColumnSet( path , newName );
        }

        public bool DeleteColumnSet( string path )
        {
            return csAccess.DeleteColumnSet( path );
        }


        public string GetColumnPath( string colName )
        {
            if (!columns.ContainsKey(colName))
                return "";

            // The path is read from the database, not from the cached Column.
            return csAccess.GetColumnPath(colName);
        }

        public string GetColumnParame(string colName, string parName)
        {
            if (!columns.ContainsKey(colName))
                return "";

            return csAccess.GetColumnParame( colName ,  parName);
        }

        public Column CreateColumn( string path, string name, string title )
        {
            Column col = new Column(this);
            string colName = col.Create( path, name, title );

            // An empty name means creation failed and nothing is registered. Assignment by indexer
            // replaces any column already held under that name.
            if( colName == "")
                return null ;

            columns[colName] = col ;
            return col;
        }

        public bool RenameColumn( string colName , string newName )
        {
            if (!columns.ContainsKey(colName))
                 throw new InnerAppExp("", "指定栏目不存在" , -1);

            columns[colName].Title = newName;
            // Success is judged by whether Title reads back as non-empty.
            if (columns[colName].Title != "")
                return true;
            else
                return false;
        }

        public bool DeleteColumn( string colName  )
        {
            if (!columns.ContainsKey(colName))
                throw new InnerAppExp("", "指定栏目不存在" , -1);

            // The entry is removed only when Clear succeeded.
            if( columns[colName].Clear( colName ) && columns.Remove( colName ) ) 
                return true ;
            else
                return false ;
        }

        public DataTable GetColumnFields( string colName )
        {
            if (!columns.ContainsKey(colName))
                throw new InnerAppExp("", "指定栏目不存在", -1);

            return columns[colName].GetFields(colName);
        }

        public string GetColumnXmlCopy( string colName )
        {
            return csAccess.GetColumnOuterXml( colName );
        }
    }
}
