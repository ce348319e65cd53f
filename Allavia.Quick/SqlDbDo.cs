using System;
using System.Data;

using System.Data.SqlClient;
using System.Data.Common;
using System.Web;

namespace Allavia.Quick {
    /// <summary>
    /// SQL Server 数据库处理
    /// </summary>
    public static class SqlDbDo {
        /// <summary>
        /// Static and shared by every overload that takes no connString, so one assignment applies
        /// process-wide. It is empty until set.
        /// </summary>
        private static string _ConnString = "";
        /// <summary>
        /// 连接字符串
        /// </summary>
        public static string ConnString {
            get { return _ConnString; }
            set { _ConnString = value; }
        }


        /// <summary>
        /// 取得数量
        /// </summary>
        /// <param name="from">从这里</param>
        /// <param name="where">条件</param>
        /// <returns></returns>
        public static int GetCount( string from, string where ) {
            System.Text.StringBuilder _Select = new System.Text.StringBuilder( 128 );
            // Both fragments are placed into the SQL text as given, so they must already be valid
            // SQL. For example, from "Users" with where "Age>18" gives "select count(*) from Users
            // where Age>18". A null or empty where drops the clause.
            _Select.AppendFormat( "select count(*) from {0} ", from );
            if( !String.IsNullOrEmpty( where ) ) {
                _Select.AppendFormat( " where {0}", where );
            }
            // ReadToIntValue returns -1 on error or NULL, so callers testing count < 1 treat a
            // failed count as no rows.
            return SqlDbDo.ReadToIntValue( _Select.ToString() );
        }
        /// <summary>
        /// 从数据库读取出数据 ReadToTable( SqlSelect, PageSize, PageIndex, out Count )
        /// </summary>
        /// <param name="query">查询对象</param>
        /// <param name="pageSize">每页最大项数</param>
        /// <param name="pageIndex">第几页，从0开始计时</param>
        /// <param name="count">总项数</param>
        /// <returns>查询结果</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1062:验证公共方法的参数", Justification = "<挂起>" )]
        public static DataTable ReadToTable( SelectQuery query, int pageSize, int pageIndex, out int count ) {
            // count is assigned before the early return, so callers still see 0 or -1 when null
            // comes back.
            count = GetCount( query.From, query.Where );
            if( count < 1 ) return null;
            string sql = query.GetPagerSql( pageSize, pageIndex );
            return SqlDbDo.ReadToTable( sql );
        }
        /// <summary>
        /// 从数据库读取出数据 ReadToTable( SqlSelect )
        /// </summary>
        /// <param name="query">查询对象</param>
        /// <param name="pager">分页对象</param>
        /// <returns>查询结果</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1062:验证公共方法的参数", Justification = "<挂起>" )]
        public static DataTable ReadToTable( SelectQuery query, IListPager pager ) {
            // Returns before counting and leaves pager.ItemCount unchanged when the page size is
            // unusable.
            if( pager.PageSize < 1 ) return null;

            int _Count = GetCount( query.From, query.Where );
            if( _Count < 1 ) {
                // Resetting ItemCount lets the pager show zero items when nothing matches or the
                // count failed.
                pager.ItemCount = 0;
                return null;
            }

            string sql = "";
            // When every row fits on one page, the unpaged SQL is run and PageIndex is left as it
            // was.
            if( _Count <= pager.PageSize ) {
                pager.ItemCount = _Count;
                sql = query.GetNormalSql();
                return SqlDbDo.ReadToTable( sql );
            }

            if( pager.ItemCount != _Count ) {
                pager.ItemCount = _Count;
            }
            // Any index below 1 becomes 0. Larger indexes are clamped to the last page instead.
            if( pager.PageIndex < 1 ) {
                pager.PageIndex = 0;
            }
            else {
                // Float division before Ceiling gives the page count. For example, 25 rows with
                // size 10 gives ceil(2.5)=3 pages, so the last index is 2, and a requested index
                // of 5 becomes 2.
                int nMaxPage = (int)Math.Ceiling( (float)_Count / pager.PageSize ) - 1;
                if( pager.PageIndex > nMaxPage ) pager.PageIndex = nMaxPage;
            }
            // The clamped PageIndex is written back to the pager before the SQL is built, so the
            // pager and the returned rows agree.
            sql = query.GetPagerSql( pager.PageSize, pager.PageIndex );
            return SqlDbDo.ReadToTable( sql );
        }
        /// <summary>
        /// 从数据库读取出数据 ReadToTable( SqlSelect )
        /// </summary>
        /// <param name="query">查询对象</param>
        /// <param name="parames">参数</param>
        /// <returns>查询结果</returns>
        public static DataTable ReadToTable( SelectQuery query, params SqlParameter[] parames ) {
            // Parameters are passed along unchanged to the text overload.
            string sql = query.GetNormalSql();
            return SqlDbDo.ReadToTable( sql, parames );
        }
        /// <summary>
        /// 从数据库读取出数据
        /// </summary>
        /// <param name="sqlQuery">查询语句</param>
        /// <param name="parames">参数</param>
        /// <returns>查询结果</returns>
        public static DataTable ReadToTable( String sqlQuery, params SqlParameter[] parames ) {
            // Routes through the shared connection string.
            return ReadToTable( _ConnString, sqlQuery, parames );
        }
        /// <summary>
        /// 从数据库读取出数据
        /// </summary>
        /// <param name="connString">使用的连接字符串</param>
        /// <param name="sqlQuery">查询语句</param>
        /// <param name="parames">参数</param>
        /// <returns>查询结果</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Security", "CA2100:审查对此 SQL 命令执行的潜在用户调用方的威胁", Justification = "<挂起>" )]
        public static DataTable ReadToTable( String connString, String sqlQuery, params SqlParameter[] parames ) {
            // The using blocks dispose the adapter, command and connection on every path,
            // including the early returns.
            using( SqlConnection conn = new SqlConnection( connString ) ) {
                using( SqlCommand cmd = new SqlCommand() ) {
                    // This call opens the connection outside the try block, so a failure to
                    // connect propagates to the caller instead of being logged and turned into
                    // null.
                    _PrepareCommand( cmd, conn, null, CommandType.Text, sqlQuery, parames );
                    using( SqlDataAdapter da = new SqlDataAdapter( cmd ) ) {
                        try {
                            DataTable dt = new DataTable();
                            da.Fill( dt );
                            // Clearing detaches the SqlParameter objects from this command. A
                            // SqlParameter can belong to only one parameter collection, so this
                            // lets the caller reuse them in a later call.
                            cmd.Parameters.Clear();
                            // An empty result returns null, the same value an error gives, so
                            // callers cannot tell the two apart.
                            if( dt != null && dt.Rows.Count > 0 ) {
                                return dt;
                            }
                            else {
                                return null;
                            }
                        }
                        catch( SqlException e ) {
                            conn.Close();
                            Todo.DebugOut( "[SqlDbDo.ReadToTable] 操作 query='" + sqlQuery + "' 出现异常：" + e.Message );
                            return null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 从数据库读取出数据
        /// </summary>
        /// <param name="query">查询语句</param>
        /// <param name="parames">参数</param>
        /// <returns>查询结果 读取器</returns>
        public static DbDataReader ReadToReader( SelectQuery query, params SqlParameter[] parames ) {
            // Closing or disposing the returned reader is the caller's job; see the overload that
            // opens the connection.
            string sql = query.GetNormalSql();
            return SqlDbDo.ReadToReader( sql, parames );
        }
        /// <summary>
        /// 从数据库读取出数据
        /// </summary>
        /// <param name="sqlQuery">查询语句</param>
        /// <param name="parames">参数</param>
        /// <returns>查询结果</returns>
        public static DbDataReader ReadToReader( String sqlQuery, params SqlParameter[] parames ) {
            // Uses the shared connection string.
            return ReadToReader( _ConnString, sqlQuery, parames );
        }
        /// <summary>
        /// 从数据库读取出数据, 关闭读取器时关闭连接
        /// </summary>
        /// <param name="connString">使用的连接字符串</param>
        /// <param name="sqlQuery">查询语句</param>
        /// <param name="parames">参数</param>
        /// <returns>查询结果</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Security", "CA2100:审查对此 SQL 命令执行的潜在用户调用方的威胁", Justification = "<挂起>" )]
        public static DbDataReader ReadToReader( String connString, String sqlQuery, params SqlParameter[] parames ) {
            // The connection is deliberately outside a using block: ownership passes to the
            // returned reader, and CommandBehavior.CloseConnection closes it when the reader is
            // closed. A caller that never closes the reader keeps the connection open.
            SqlConnection conn = new SqlConnection( connString );
            using( SqlCommand cmd = new SqlCommand() ) {
                try {
                    _PrepareCommand( cmd, conn, null, CommandType.Text, sqlQuery, parames );
                    // Disposing the command at the end of the using block does not close the
                    // reader or its connection.
                    SqlDataReader r = cmd.ExecuteReader( CommandBehavior.CloseConnection );
                    cmd.Parameters.Clear();
                    return r;
                }
                catch( SqlException e ) {
                    // No reader exists on this path to own the connection, so it is closed here
                    // before returning null.
                    conn.Close();
                    Todo.DebugOut( "[SqlDbDo.ReadToReader] 操作 query='" + sqlQuery + "' 出现异常：" + e.Message );
                    return null;
                }
            }
        }

        /// <summary>
        /// 读取出1条数据 object
        /// </summary>
        /// <param name="query">查询对象</param>
        /// <param name="parames">参数</param>
        /// <returns></returns>
        public static object ReadToValue( SelectQuery query, params SqlParameter[] parames ) {
            // Builds the unpaged SQL and delegates.
            string sql = query.GetNormalSql();
            return ReadToValue( sql, parames );
        }
        /// <summary>
        /// 读出数据库1个字段 object
        /// </summary>
        /// <param name="sqlQuery">查询语句</param>
        /// <param name="parames">参数</param>
        /// <returns>查询结果</returns>
        public static object ReadToValue( String sqlQuery, params SqlParameter[] parames ) {
            // Uses the shared connection string.
            return ReadToValue( _ConnString, sqlQuery, parames );
        }
        /// <summary>
        /// 读出数据库1个字段 object
        /// </summary>
        /// <param name="connString">使用的连接字符串</param>
        /// <param name="sqlQuery">查询语句</param>
        /// <param name="parames">参数</param>
        /// <returns>查询结果</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Security", "CA2100:审查对此 SQL 命令执行的潜在用户调用方的威胁", Justification = "<挂起>" )]
        public static object ReadToValue( String connString, String sqlQuery, params SqlParameter[] parames ) {
            // ExecuteScalar reads only the first column of the first row; any other rows or
            // columns are ignored.
            using( SqlConnection conn = new SqlConnection( connString ) ) {
                using( SqlCommand cmd = new SqlCommand() ) {
                    try {
                        _PrepareCommand( cmd, conn, null, CommandType.Text, sqlQuery, parames );
                        Object obj = cmd.ExecuteScalar();
                        cmd.Parameters.Clear();
                        // No rows (null) and an SQL NULL in the first cell (DBNull) both return
                        // null.
                        if( Object.Equals( obj, null ) || Object.Equals( obj, DBNull.Value ) ) {
                            return null;
                        }
                        return obj;
                    }
                    catch( SqlException e ) {
                        conn.Close();
                        Todo.DebugOut( "[SqlDbDo.ReadToValue] 操作 query='" + sqlQuery + "' 出现异常：" + e.Message );
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// 读出数据库1个字段 int
        /// </summary>
        /// <param name="query">查询对象</param>
        /// <param name="parames">参数</param>
        /// <returns>查询结果, -1 表示无值或异常</returns>
        public static int ReadToIntValue( SelectQuery query, params SqlParameter[] parames ) {
            // Builds the unpaged SQL and delegates.
            string sql = query.GetNormalSql();
            return ReadToIntValue( sql, parames );
        }
        /// <summary>
        /// 读出数据库1个字段 int
        /// </summary>
        /// <param name="sqlQuery">查询语句</param>
        /// <param name="parames">参数</param>
        /// <returns>查询结果, -1 表示无值或异常</returns>
        public static int ReadToIntValue( String sqlQuery, params SqlParameter[] parames ) {
            // Uses the shared connection string.
            return ReadToIntValue( _ConnString, sqlQuery, parames );
        }
        /// <summary>
        /// 读出数据库1个字段 int
        /// </summary>
        /// <param name="connString">使用的连接字符串</param>
        /// <param name="sqlQuery">查询语句</param>
        /// <param name="parames">参数</param>
        /// <returns>查询结果, -1 表示无值或异常</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Security", "CA2100:审查对此 SQL 命令执行的潜在用户调用方的威胁", Justification = "<挂起>" )]
        public static int ReadToIntValue( String connString, String sqlQuery, params SqlParameter[] parames ) {
            using( SqlConnection conn = new SqlConnection( connString ) ) {
                using( SqlCommand cmd = new SqlCommand() ) {
                    try {
                        _PrepareCommand( cmd, conn, null, CommandType.Text, sqlQuery, parames );
                        Object obj = cmd.ExecuteScalar();
                        cmd.Parameters.Clear();
                        if( Object.Equals( obj, null ) || Object.Equals( obj, DBNull.Value ) ) {
                            // -1 covers no row and NULL, and the conversion below also falls back
                            // to -1. A stored -1 therefore cannot be told apart from a missing
                            // value.
                            return -1;
                        }
                        return Todo.ToInt32( obj.ToString(), -1 );
                    }
                    catch( SqlException e ) {
                        conn.Close();
                        Todo.DebugOut( "[SqlDbDo.ReadToValue] 操作 query='" + sqlQuery + "' 出现异常：" + e.Message );
                        return -1;
                    }
                }
            }
        }

        /// <summary>
        /// 读出数据库1个字段 string
        /// </summary>
        /// <param name="query">查询对象</param>
        /// <param name="parames">参数</param>
        /// <returns>查询结果</returns>
        public static string ReadToStrValue( SelectQuery query, params SqlParameter[] parames ) {
            // Builds the unpaged SQL and delegates.
            string sql = query.GetNormalSql();
            return ReadToStrValue( sql, parames );
        }
        /// <summary>
        /// 读出数据库1个字段 string
        /// </summary>
        /// <param name="sqlQuery">查询语句</param>
        /// <param name="parames">参数</param>
        /// <returns>查询结果</returns>
        public static string ReadToStrValue( String sqlQuery, params SqlParameter[] parames ) {
            // Uses the shared connection string.
            return ReadToStrValue( _ConnString, sqlQuery, parames );
        }
        /// <summary>
        /// 读出数据库1个字段 string
        /// </summary>
        /// <param name="connString">使用的连接字符串</param>
        /// <param name="sqlQuery">查询语句</param>
        /// <param name="parames">参数</param>
        /// <returns>查询结果, 无值为空串, 异常为 null</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Security", "CA2100:审查对此 SQL 命令执行的潜在用户调用方的威胁", Justification = "<挂起>" )]
        public static string ReadToStrValue( String connString, String sqlQuery, params SqlParameter[] parames ) {
            using( SqlConnection conn = new SqlConnection( connString ) ) {
                using( SqlCommand cmd = new SqlCommand() ) {
                    try {
                        _PrepareCommand( cmd, conn, null, CommandType.Text, sqlQuery, parames );
                        Object obj = cmd.ExecuteScalar();
                        cmd.Parameters.Clear();
                        if( Object.Equals( obj, null ) || Object.Equals( obj, DBNull.Value ) ) {
                            // No row, or NULL, gives "". Callers can separate that from the null
                            // returned on SqlException.
                            return "";
                        }
                        // Non-string scalars are formatted with ToString, for example a number or
                        // a date in the server's culture.
                        return obj.ToString();
                    }
                    catch( SqlException e ) {
                        conn.Close();
                        Todo.DebugOut( "[SqlDbDo.ReadToValue] 操作 query='" + sqlQuery + "' 出现异常：" + e.Message );
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// 执行操作， 插入，删除，修改 ExecuteNonQuery
        /// </summary>
        /// <param name="sqlQuery">查询语句 insert , update , drop 等</param>
        /// <param name="parames">参数</param>
        /// <returns>受影响的行数目</returns>
        public static int RunCommand( String sqlQuery, params SqlParameter[] parames ) {
            // Uses the shared connection string.
            return RunCommand( _ConnString, sqlQuery, parames );
        }
        /// <summary>
        /// 执行操作， 插入，删除，修改 ExecuteNonQuery
        /// </summary>
        /// <param name="connString">使用的连接字符串</param>
        /// <param name="sqlQuery">查询语句 insert , update , drop 等</param>
        /// <param name="parames">参数</param>
        /// <returns>受影响的行数目</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Security", "CA2100:审查对此 SQL 命令执行的潜在用户调用方的威胁", Justification = "<挂起>" )]
        public static int RunCommand( String connString, String sqlQuery, params SqlParameter[] parames ) {

            using( SqlConnection conn = new SqlConnection( connString ) ) {
                using( SqlCommand cmd = new SqlCommand() ) {
                    try {
                        _PrepareCommand( cmd, conn, null, CommandType.Text, sqlQuery, parames );
                        // ExecuteNonQuery returns the rows affected by INSERT, UPDATE and DELETE,
                        // and -1 for statements that affect no rows, such as DDL.
                        int nRowsAffected = cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
                        return nRowsAffected;
                    }
                    catch( SqlException e ) {
                        conn.Close();
                        Todo.DebugOut( "[SqlDbDo.RunCommand] 操作 query='" + sqlQuery + "' 出现异常：" + e.Message );
                        // 0 on failure, the same as a statement that matched no rows.
                        return 0;
                    }
                }
            }
        }
        /// <summary>
        /// 执行存储过程
        /// </summary>
        /// <param name="procName">存储过程名称</param>
        /// <param name="parames">参数</param>
        /// <returns>存储过程执行结果</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Security", "CA2100:审查对此 SQL 命令执行的潜在用户调用方的威胁", Justification = "<挂起>" )]
        public static DataTable RunProcedureToTable( string procName, params SqlParameter[] parames ) {
            // Always uses the shared connection string; there is no per-call connection overload
            // for procedures.
            using( SqlConnection conn = new SqlConnection( _ConnString ) ) {
                using( SqlCommand cmd = new SqlCommand() ) {
                    // The procedure name is the command text, and CommandType.StoredProcedure
                    // makes the parameters bind by name.
                    _PrepareCommand( cmd, conn, null, CommandType.StoredProcedure, procName, parames );
                    using( SqlDataAdapter da = new SqlDataAdapter( cmd ) ) {
                        try {
                            DataTable dt = new DataTable();
                            da.Fill( dt );
                            cmd.Parameters.Clear();
                            // An empty result set returns null, as with ReadToTable.
                            if( dt != null && dt.Rows.Count > 0 ) {
                                return dt;
                            }
                            else {
                                return null;
                            }
                        }
                        catch( SqlException e ) {
                            conn.Close();
                            Todo.DebugOut( "[SqlDbDo.RunProcedureToTable] 调用存储过程 '" + procName + "' 出现异常：" + e.Message );
                            return null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 执行存储过程, 关闭读取器时关闭连接
        /// </summary>
        /// <param name="procName">存储过程名称</param>
        /// <param name="parames">参数</param>
        /// <returns>存储过程执行结果</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Security", "CA2100:审查对此 SQL 命令执行的潜在用户调用方的威胁", Justification = "<挂起>" )]
        public static DbDataReader RunProcedureToReader( string procName, params SqlParameter[] parames ) {
            // As in ReadToReader, the returned reader owns the connection and closes it when it is
            // closed.
            SqlConnection conn = new SqlConnection( _ConnString );
            using( SqlCommand cmd = new SqlCommand() ) {
                try {
                    _PrepareCommand( cmd, conn, null, CommandType.StoredProcedure, procName, parames );
                    SqlDataReader r = cmd.ExecuteReader( CommandBehavior.CloseConnection );
                    cmd.Parameters.Clear();
                    return r;
                }
                catch( SqlException e ) {
                    // The connection is closed here only because no reader was handed out.
                    conn.Close();
                    Todo.DebugOut( "[SqlDbDo.RunProcedureToReader] 调用存储过程 '" + procName + "' 出现异常：" + e.Message );
                    return null;
                }
            }
        }
        /// <summary>
        /// 执行存储过程
        /// </summary>
        /// <param name="procName">存储过程名称</param>
        /// <param name="parames">参数</param>
        /// <returns>存储过程执行结果 -1 表示异常</returns>
        public static int RunProcedure( string procName, params SqlParameter[] parames ) {
            using( SqlConnection conn = new SqlConnection( _ConnString ) ) {
                using( SqlCommand cmd = new SqlCommand() ) {
                    try {
                        _PrepareCommand( cmd, conn, null, CommandType.StoredProcedure, procName, parames );
                        // The count reflects the procedure's statements. With SET NOCOUNT ON it is
                        // -1, the same value returned on error.
                        int res = cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
                        return res;
                    }
                    catch( SqlException e ) {
                        conn.Close();
                        Todo.DebugOut( "[SqlDbDo.RunProcedure] 调用存储过程 '" + procName + "' 出现异常：" + e.Message );
                        return -1;
                    }
                }
            }
        }

        /// <summary>
        /// 执行存储过程, 返回影响行数 rowsAffected
        /// </summary>
        /// <param name="procName">存储过程名称</param>
        /// <param name="parames">参数</param>
        /// <param name="rowsAffected">出参，受影响的行数</param>
        /// <returns>存储过程执行结果 -1 表示异常</returns>
        public static int RunProcedure( string procName, out int rowsAffected, params SqlParameter[] parames ) {
            // The out parameter must be assigned on every path, including the catch that returns
            // -1.
            rowsAffected = 0;
            using( SqlConnection conn = new SqlConnection( _ConnString ) ) {
                using( SqlCommand cmd = new SqlCommand() ) {
                    try {
                        _PrepareCommand( cmd, conn, null, CommandType.StoredProcedure, procName, parames );
                        // Appended after the caller's parameters to capture the procedure's RETURN
                        // value. Callers must not pass a parameter with the same name.
                        cmd.Parameters.Add( new SqlParameter( "ReturnValue", SqlDbType.Int, 9, ParameterDirection.ReturnValue, false, 0, 0, String.Empty, DataRowVersion.Default, null ) );
                        rowsAffected = cmd.ExecuteNonQuery();
                        // The return value is populated once ExecuteNonQuery finishes. The cast
                        // expects an Int32, as declared by SqlDbType.Int above.
                        int res = (Int32)cmd.Parameters["ReturnValue"].Value;
                        cmd.Parameters.Clear();
                        return res;
                    }
                    catch( SqlException e ) {
                        conn.Close();
                        Todo.DebugOut( "[SqlDbDo.RunProcedure] 调用存储过程 '" + procName + "' 出现异常：" + e.Message );
                        return -1;
                    }
                }
            }
        }

        /// <summary>
        /// 生成1个 SqlParameter 输入参数
        /// </summary>
        /// <param name="paramName">参数名</param>
        /// <param name="dbType">参数类型</param>
        /// <param name="Size">参数大小，不大于0时不指定</param>
        /// <param name="Value">参数值</param>
        /// <returns></returns>
        public static SqlParameter MakeInputParam( String paramName, SqlDbType dbType, Int32 Size, Object Value ) {
            SqlParameter p;
            // A Size of 0 or less leaves the size unspecified, so the provider infers it from the
            // value.
            if( Size > 0 ) p = new SqlParameter( paramName, dbType, Size );
            else p = new SqlParameter( paramName, dbType );
            // Direction is set explicitly to Input. The value is stored as given, so callers pass
            // DBNull.Value for SQL NULL.
            p.Direction = ParameterDirection.Input;
            p.Value = Value;
            return p;
        }

        /// <summary>
        /// 为执行命令准备参数
        /// </summary>
        /// <param name="cmd">SqlCommand 命令</param>
        /// <param name="conn">已经存在的数据库连接</param>
        /// <param name="trans">数据库事物处理</param>
        /// <param name="cmdType">SqlCommand命令类型 存储过程， T-SQL语句 等</param>
        /// <param name="cmdText">命令文本,T-SQL语句例如 Select * from Products 或存储过程名</param>
        /// <param name="cmdParms">SqlCommand命令的参数</param>
        private static void _PrepareCommand( SqlCommand cmd, SqlConnection conn, SqlTransaction trans, CommandType cmdType, string cmdText, SqlParameter[] cmdParms ) {
            // Every caller in this class passes a freshly created connection, so it is always
            // opened here.
            if( conn.State != ConnectionState.Open )
                conn.Open();

            cmd.Connection = conn;
            cmd.CommandText = cmdText;
            cmd.CommandType = cmdType;

            // Every caller in this class passes null, so no transaction is attached.
            if( trans != null )
                cmd.Transaction = trans;

            // A params array passed explicitly as null is skipped instead of throwing.
            if( cmdParms != null ) {
                foreach( SqlParameter parm in cmdParms ) {
                    cmd.Parameters.Add( parm );
                }
            }
        }
    }
}
