using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Allavia.Quick;
using SiteCommon = Allavia.WebIntelli.Common.Common;

namespace Allavia.WebIntelli.Data.CMS
{
    /// <summary>
    /// 站点内容数据库操作：数据库的创建、备份、还原、分离，内容表与字段的维护
    /// </summary>
    public static class Data
    {
        /// <summary>
        /// 服务器级操作使用的连接：站点连接字符串指向 master 库
        /// </summary>
        private static string MasterConnStr
        {
            get
            {
                // Only the $_DbName_$ placeholder is replaced, in any case. For example
                // "Database=$_DbName_$;..." becomes "Database=master;...".
                return Regex.Replace(SiteCommon.SiteConnectionString, @"\$_DbName_\$", "master", RegexOptions.IgnoreCase);
            }
        }

        /// <summary>
        /// 名称放入 [] 中，] 双写
        /// </summary>
        private static string Quote(string name)
        {
            // Used where a name cannot be passed as a parameter. For example a]b becomes [a]]b].
            return "[" + name.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Builds a Unicode string literal with single quotes doubled. For example O'Neil becomes
        /// N'O''Neil'.
        /// </summary>
        private static string Literal(string value)
        {
            return "N'" + value.Replace("'", "''") + "'";
        }

        public static DataTable ReadToTable(string connStr, string sql)
        {
            return SqlDbDo.ReadToTable(connStr, sql);
        }

        public static int RunCommand(string connStr, string sql)
        {
            return SqlDbDo.RunCommand(connStr, sql);
        }

        /// <summary>
        /// 创建数据库，数据文件 dbPath+name.mdf，日志文件 dbPath+name_log.ldf
        /// </summary>
        public static bool CreateDb(string dbPath, string dbName)
        {
            // CREATE DATABASE takes no parameters, so names and paths are written inline. dbPath
            // is joined with no separator and must end with one: D:\db\ and site1 give
            // D:\db\site1.mdf.
            string sql = "CREATE DATABASE " + Quote(dbName)
                + " ON PRIMARY (NAME = " + Literal(dbName) + ", FILENAME = " + Literal(dbPath + dbName + ".mdf") + ")"
                + " LOG ON (NAME = " + Literal(dbName + "_log") + ", FILENAME = " + Literal(dbPath + dbName + "_log.ldf") + ")";
            return SqlDbDo.RunCommand(MasterConnStr, sql) != 0;
        }

        /// <summary>
        /// 数据库名称是否可用（不存在同名数据库）
        /// </summary>
        public static bool ValidateDb(string dbName)
        {
            // True only when no database of that name exists.
            return SqlDbDo.ReadToIntValue(MasterConnStr, "SELECT COUNT(*) FROM master.dbo.sysdatabases WHERE name = @name",
                new SqlParameter("@name", dbName)) <= 0;
        }

        public static bool BackupDb(string dbName, string bakFile)
        {
            // WITH INIT overwrites any backup sets already in the file.
            return SqlDbDo.RunCommand(MasterConnStr, "BACKUP DATABASE @name TO DISK = @file WITH INIT",
                new SqlParameter("@name", dbName), new SqlParameter("@file", bakFile)) != 0;
        }

        /// <summary>
        /// 从备份文件还原数据库，文件移到 dbPath 下的 name.mdf 与 name_log.ldf
        /// </summary>
        public static bool RestoreDb(string dbName, string bakFile, string dbPath)
        {
            // MOVE needs the logical file names stored in the backup, so they are read first.
            DataTable files = SqlDbDo.ReadToTable(MasterConnStr, "RESTORE FILELISTONLY FROM DISK = @file", new SqlParameter("@file", bakFile));
            if (files == null)
                return false;
            string dataName = "", logName = "";
            foreach (DataRow dr in files.Rows)
            {
                // Rows of type L are log files. Every other row overwrites dataName, so with
                // several data files only the last one is kept.
                if (DataDo.Get("Type", dr) == "L")
                    logName = DataDo.Get("LogicalName", dr);
                else
                    dataName = DataDo.Get("LogicalName", dr);
            }
            // REPLACE overwrites an existing database of the same name. Both files go to dbPath
            // under the new name.
            return SqlDbDo.RunCommand(MasterConnStr,
                "RESTORE DATABASE @name FROM DISK = @file WITH MOVE @data TO @mdf, MOVE @log TO @ldf, REPLACE",
                new SqlParameter("@name", dbName), new SqlParameter("@file", bakFile),
                new SqlParameter("@data", dataName), new SqlParameter("@mdf", dbPath + dbName + ".mdf"),
                new SqlParameter("@log", logName), new SqlParameter("@ldf", dbPath + dbName + "_log.ldf")) != 0;
        }

        public static bool DetachDb(string dbName)
        {
            // Closes the pooled connections of the whole process, so no pooled connection keeps
            // the database in use while it is detached.
            SqlConnection.ClearAllPools();
            return SqlDbDo.RunCommand(MasterConnStr, "EXEC master.dbo.sp_detach_db @dbname = @name",
                new SqlParameter("@name", dbName)) != 0;
        }

        /// <summary>
        /// 创建内容表，每个 field 元素一列，类型取自字段类型的 dbCmd / dbType
        /// </summary>
        public static bool CreateDbTable(string connStr, string table, XmlNodeList fields)
        {
            StringBuilder cols = new StringBuilder();
            foreach (XmlNode field in fields)
            {
                // Skips comments and text between the field elements. With no element fields the
                // column list is empty and the server rejects the statement.
                if (field.NodeType != XmlNodeType.Element)
                    continue;
                if (cols.Length > 0)
                    cols.Append(", ");
                cols.Append(Quote(XmlDo.GetAttr("name", field))).Append(" ")
                    .Append(SiteCommon.GetFieldTypeDbCmd(XmlDo.GetAttr("type", field)));
            }
            return SqlDbDo.RunCommand(connStr, "CREATE TABLE " + Quote(table) + " (" + cols + ")") != 0;
        }

        public static bool DeleteDbTable(string connStr, string table)
        {
            return SqlDbDo.RunCommand(connStr, "DROP TABLE " + Quote(table)) != 0;
        }

        /// <summary>
        /// 添加字段；notNull 为真时允许空值，否则不允许空值并给出默认值
        /// </summary>
        public static bool CreateDbField(string connStr, string table, string field, string type, string defaultValue, bool notNull)
        {
            string sql = "ALTER TABLE " + Quote(table) + " ADD " + Quote(field) + " " + SiteCommon.GetFieldTypeAttr(type, "dbType");
            // The default is always sent as an N'' string literal, whatever the column type. For a
            // NOT NULL column it also fills the rows that already exist.
            sql += notNull ? " NULL" : " NOT NULL DEFAULT (" + Literal(defaultValue) + ")";
            return SqlDbDo.RunCommand(connStr, sql) != 0;
        }

        public static bool UpdateDbField(string connStr, string table, string field, string type, bool notNull)
        {
            string sql = "ALTER TABLE " + Quote(table) + " ALTER COLUMN " + Quote(field) + " " + SiteCommon.GetFieldTypeAttr(type, "dbType");
            // No default is given here, so NOT NULL fails on the server while any row still holds
            // a null.
            sql += notNull ? " NULL" : " NOT NULL";
            return SqlDbDo.RunCommand(connStr, sql) != 0;
        }

        public static bool DeleteDbField(string connStr, string table, string field)
        {
            return SqlDbDo.RunCommand(connStr, "ALTER TABLE " + Quote(table) + " DROP COLUMN " + Quote(field)) != 0;
        }
    }
}
