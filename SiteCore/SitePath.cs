/*
 * Holds the site's file-system paths and database connection-string helpers, set up once by the
 * static constructor from the application root. The content-source definition file (CSDFile) is
 * central: GetSiteConnStr and SetSiteConnStr read and write the connString attribute of its root
 * element, and CreateContentEdit looks a named column up in it. A cached connection string is kept
 * in strSqlCon and is updated by SetSiteConnStr only after the file has been saved.
 */
using System;
using System.Web;
using System.Data.SqlClient;
using System.Web.UI;
using System.Configuration;
using Allavia.WebIntelli.Common;
using Allavia.WebIntelli.Data;
using CommonCore;

using ElviBex;
namespace SiteCore
{
	//*********************************************************************
    //SitePath   网站路径类
    public class SitePath
    {
        /// <summary>
        /// Cached connection string returned by DBSqlConStr.
        /// </summary>
        static string strSqlCon;

        public static string RootPath;        //网站的根目录
        public static string PartsPath;       //部件目录
        public static string PDFsPath;        //PDF文件目录
        public static string CSDFile;         //内容源定义文件
        static SitePath()
        {
            // This value is replaced at the end of the constructor, so Common.SiteConnectionString
            // is the value that remains.
            strSqlCon = ConfigurationSettings.AppSettings["ConnectionString"];

            RootPath = HttpRuntime.AppDomainAppPath;
            // AppDomainAppPath ends with a separator, so this is the "~parts" folder directly
            // under the application root.
            PartsPath = HttpRuntime.AppDomainAppPath + "~parts\\";
            PDFsPath = HttpRuntime.AppDomainAppPath;
            CSDFile = HttpRuntime.AppDomainAppPath + "App_Data\\ContentSource.define";
            strSqlCon = Common.SiteConnectionString;
        }
        //获取当前网站实例的数据库连接字符串
        public static string GetSiteConnStr()
        {
            // The file is loaded again on each call; "" is returned when it cannot be loaded or
            // has no root.
            XmlDom xd = new XmlDom(CSDFile);
            if (xd.IsReady && xd.RootNode != null)
                return xd.RootNode.GetAttr("connString");
            return "";
        }
        //设置当前网站实例的数据库连接字符串
        public static bool SetSiteConnStr(string newConnStr)
        {
            XmlDom xd = new XmlDom(CSDFile);
            if (xd.IsReady && xd.RootNode != null)
            {
                if (!xd.RootNode.SetAttr("connString", newConnStr)) return false;
                if (!xd.Save()) return false;
                // The cache changes only after both the attribute update and the save succeed, so
                // a failed save leaves the old value in use.
                strSqlCon = newConnStr;
                return true;
            }
            return false;
        }
       
        //得到数据库连接字符串'根据数据库名称获得连接字符串
        public static string DBSqlConStr(string dbname)
        {
            // Returns the cached string for every database name passed in.
            return strSqlCon;
        }

        //创建一个contentEdit实例
        public static ContentEdit CreateContentEdit(string colName)
        {
            Todo.DebugOut("[SitePath.CreateContentEdit]  colName=" + colName);
            XmlDom xd = new XmlDom(CSDFile);
            Todo.DebugOut("[SitePath.CreateContentEdit]  CSDFile=" + SitePath.CSDFile);
            if (!xd.IsReady || xd.RootNode == null)
                return null;
            string dbName = xd.RootNode.GetAttr("dbName");       //'获取数据库名称
            Todo.DebugOut("[SitePath.CreateContentEdit]  dbName=" + dbName);
            // Finds the column element with that name anywhere in the file, at any depth.
            XmlDomNode xdn = xd.GetNode("//column[@name='"+colName+"']");
            if (xdn == null)
                return null;

            // The column's whole definition, including its children, is passed to ContentEdit as
            // an XML string.
            String defStr = xdn.OuterXml;
            return new ContentEdit(colName, DBSqlConStr(dbName), "admin", defStr);
        }
    }

}
