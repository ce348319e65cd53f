/*
 * Runs SQL text through OLE DB, opening a fresh connection for each call. Each reader has two
 * overloads: one uses the shared ConnString and the other takes an explicit connection string. All
 * of them go through _PrepareCommand, which opens the connection and attaches the parameters, and
 * they clear the parameters after executing. An OleDbException is logged and turned into a
 * sentinel value: null, -1, "" or 0. ExecuteSqls instead runs a batch inside a transaction and
 * rethrows. ConnString must be set before the overloads that omit a connection string are used.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.Common;
using System.Data.SqlClient;
using Allavia.Quick;

namespace Allavia.Quick
{
	/// <summary>
	/// OleDbDo 原则上，除了获得为true的返回值，一切操作均为非法操作。 
	/// </summary>
	public static class OleDbDo
	{
		/// <summary>
		/// Starts as "" and is shared by every caller of the overloads that take no connection
		/// string.
		/// </summary>
		static private string _ConnString = "";
		/// <summary>
		/// 获取或设置默认连接字符串。
		/// </summary>
		static public string ConnString { get { return _ConnString; } set { _ConnString = value; } }
		/// <summary>
		/// 向静态ConnString发送sqlQuery查询，返回DataTable查询数据。
		/// </summary>
		static public DataTable ReadToTable(string sqlQuery, params OleDbParameter[] parames)
		{
			return ReadToTable(_ConnString, sqlQuery, parames);
		}
		/// <summary>
		/// 向connString发送sqlQuery查询，返回DataTable查询数据。
		/// </summary>
		/// <param name="connString">连接字符串。</param>
		/// <param name="sqlQuery">查询语句，可带参数。</param>
		/// <param name="parames">查询语句参数。。</param>
		/// <returns>查询出现异常时返回null，否则返回DataTable，调用者应先检查返回值null后访问。</returns>
		static public DataTable ReadToTable(string connString, string sqlQuery, params OleDbParameter[] parames)
		{
			using (OleDbConnection conn = new OleDbConnection(connString))
			{
				using (OleDbCommand comm = new OleDbCommand())
				{
					// _PrepareCommand opens the connection outside the try, so a failed open
					// throws to the caller instead of returning the sentinel. The same holds in
					// every method here.
					_PrepareCommand(comm, conn, null, CommandType.Text, sqlQuery, parames);
					using (OleDbDataAdapter da = new OleDbDataAdapter(comm))
					{
						try
						{
							DataTable ret = new DataTable();
							da.Fill(ret);
							// Clearing detaches the caller's OleDbParameter objects from this
							// command. An OleDbParameter can belong to only one collection, so
							// this lets the same objects be added to another command.
							comm.Parameters.Clear();
							// An empty result set returns null rather than an empty table, so "no
							// rows" looks the same as a failed query.
							if (ret != null && ret.Rows.Count > 0) return ret;
							return null;
						}
						catch (OleDbException e)
						{
							conn.Close();
							Todo.DebugOut("[OleDbDo.ReadToTable] 操作 query='" + sqlQuery + "' 出现异常：" + e.Message);
							return null;
						}
					}
				}
			}
		}


		/// <summary>
		/// 向静态ConnString发送sqlQuery查询，返回DbDataReader查询数据。
		/// </summary>
		static public DbDataReader ReadToReader(string sqlQuery, params OleDbParameter[] parames)
		{
			return ReadToReader(_ConnString, sqlQuery, parames);
		}
		/// <summary>
		/// 向connString发送sqlQuery查询，返回DbDataReader查询数据。
		/// </summary>
		/// <param name="connString">连接字符串。</param>
		/// <param name="sqlQuery">查询语句，可带参数。</param>
		/// <param name="parames">查询语句参数。。</param>
		/// <returns>查询出现异常时返回null，否则返回DbDataReader，调用者应先检查返回值null后访问。</returns>
		static public DbDataReader ReadToReader(string connString, string sqlQuery, params OleDbParameter[] parames)
		{
			// 连接在关闭读取器时关闭
			OleDbConnection conn = new OleDbConnection(connString);
			using (OleDbCommand comm = new OleDbCommand())
			{
				_PrepareCommand(comm, conn, null, CommandType.Text, sqlQuery, parames);
				try
				{
					// The returned reader owns the connection through CloseConnection, so the
					// caller must close or dispose the reader to release it.
					OleDbDataReader ret = comm.ExecuteReader(CommandBehavior.CloseConnection);
					comm.Parameters.Clear();
					return ret;
				}
				catch (OleDbException e)
				{
					conn.Close();
					Todo.DebugOut("[OleDbDo.ReadToReader] 操作 query='" + sqlQuery + "' 出现异常：" + e.Message);
					return null;
				}
			}
		}

		/// <summary>
		/// 向静态ConnString发送sqlQuery查询，返回查询的第一行第一列的值。
		/// </summary>
		static public object ReadToValue(string sqlQuery, params OleDbParameter[] parames)
		{
			return ReadToValue(_ConnString, sqlQuery, parames);
		}
		/// <summary>
		/// 向connString发送sqlQuery查询，返回查询的第一行第一列的值。
		/// </summary>
		/// <param name="connString">连接字符串。</param>
		/// <param name="sqlQuery">查询语句，可带参数。</param>
		/// <param name="parames">查询语句参数。。</param>
		/// <returns>查询出现异常时返回null，否则返回查询的第一行第一列的值，调用者应先检查返回值null后访问。</returns>
		static public object ReadToValue(string connString, string sqlQuery, params OleDbParameter[] parames)
		{
			using (OleDbConnection conn = new OleDbConnection(connString))
			{
				using (OleDbCommand comm = new OleDbCommand())
				{
					_PrepareCommand(comm, conn, null, CommandType.Text, sqlQuery, parames);
					try
					{
						object ret = comm.ExecuteScalar();
						comm.Parameters.Clear();
						// A query with no rows (null) and a database NULL both come back as null.
						if (ret == null || ret == DBNull.Value) return null;
						return ret;
					}
					catch (OleDbException e)
					{
						conn.Close();
						Todo.DebugOut("[OleDbDo.ReadToValue] 操作 query='" + sqlQuery + "' 出现异常：" + e.Message);
						return null;
					}
				}
			}
		}
		/// <summary>
		/// 向静态ConnString发送sqlQuery查询，返回int值类型的第一行第一列的值。
		/// </summary>
		static public int ReadToIntValue(string sqlQuery, params OleDbParameter[] parames)
		{
			return ReadToIntValue(_ConnString, sqlQuery, parames);
		}
		/// <summary>
		/// 向connString发送sqlQuery查询，返回int值类型的第一行第一列的值。
		/// </summary>
		/// <param name="connString">连接字符串。</param>
		/// <param name="sqlQuery">查询语句，可带参数。</param>
		/// <param name="parames">查询语句参数。。</param>
		/// <returns>查询出现异常时返回-1，否则返回查询的第一行第一列的值，调用者应先检查返回值是否为-1。</returns>
		static public int ReadToIntValue(string connString, string sqlQuery, params OleDbParameter[] parames)
		{
			using (OleDbConnection conn = new OleDbConnection(connString))
			{
				using (OleDbCommand comm = new OleDbCommand())
				{
					_PrepareCommand(comm, conn, null, CommandType.Text, sqlQuery, parames);
					try
					{
						object ret = comm.ExecuteScalar();
						comm.Parameters.Clear();
						// No row, a NULL and a logged error all give -1, so a stored value of -1
						// cannot be told apart from them. Convert.ToInt32 throws for non-numeric
						// or out-of-range values, and that exception is not caught.
						if (ret == null || ret == DBNull.Value) return -1;
						return Convert.ToInt32(ret);
					}
					catch (OleDbException e)
					{
						conn.Close();
						Todo.DebugOut("[OleDbDo.ReadToValue] 操作 query='" + sqlQuery + "' 出现异常：" + e.Message);
						return -1;
					}
				}
			}
		}
		/// <summary>
		/// 向静态ConnString发送sqlQuery查询，返回string值类型的第一行第一列的值。
		/// </summary>
		static public string ReadToStrValue(string sqlQuery, params OleDbParameter[] parames)
		{
			return ReadToStrValue(_ConnString, sqlQuery, parames);
		}
		/// <summary>
		/// 向connString发送sqlQuery查询，返回string值类型的第一行第一列的值。
		/// </summary>
		/// <param name="connString">连接字符串。</param>
		/// <param name="sqlQuery">查询语句，可带参数。</param>
		/// <param name="parames">查询语句参数。。</param>
		/// <returns>查询出现异常时返回null，否则返回查询的第一行第一列的值，调用者应先检查返回值String.IsNullOrEmpty(ret)。</returns>
		static public string ReadToStrValue(string connString, string sqlQuery, params OleDbParameter[] parames)
		{
			using (OleDbConnection conn = new OleDbConnection(connString))
			{
				using (OleDbCommand comm = new OleDbCommand())
				{
					_PrepareCommand(comm, conn, null, CommandType.Text, sqlQuery, parames);
					try
					{
						object ret = comm.ExecuteScalar();
						comm.Parameters.Clear();
						// No row or NULL gives "", while an error gives null, so checking for null
						// first separates the two cases.
						if (ret == null || ret == DBNull.Value) return "";
						return ret.ToString();
					}
					catch (OleDbException e)
					{
						conn.Close();
						Todo.DebugOut("[OleDbDo.ReadToStrValue] 操作 query='" + sqlQuery + "' 出现异常：" + e.Message);
						return null;
					}
				}
			}
		}

		/// <summary>
		/// 向静态ConnString发送sqlQuery命令。
		/// </summary>
		/// <returns>返回sqlQuery操作影响到的行数。</returns>
		static public int RunCommand(string sqlQuery, params OleDbParameter[] parames)
		{
			return RunCommand(_ConnString, sqlQuery, parames);
		}

		/// <summary>
		/// 向connString发送sqlQuery命令。
		/// </summary>
		/// <param name="connString">连接字符串。</param>
		/// <param name="sqlQuery">命令语句，可带参数。</param>
		/// <param name="parames">命令语句参数。</param>
		/// <returns>返回sqlQuery操作影响到的行数。</returns>
		static public int RunCommand(string connString, string sqlQuery, params OleDbParameter[] parames)
		{
			using (OleDbConnection conn = new OleDbConnection(connString))
			{
				using (OleDbCommand comm = new OleDbCommand())
				{
					_PrepareCommand(comm, conn, null, CommandType.Text, sqlQuery, parames);
					try
					{
						// ExecuteNonQuery returns the affected row count, or -1 for statements
						// that affect no rows, such as a SELECT. A failure returns 0, the same as
						// an update that matched nothing.
						int ret = comm.ExecuteNonQuery();
						comm.Parameters.Clear();
						return ret;
					}
					catch (OleDbException e)
					{
						conn.Close();
						Todo.DebugOut("[OleDbDo.RunCommand] 操作 query='" + sqlQuery + "' 出现异常：" + e.Message);
						return 0;
					}
				}
			}
		}
		/// <summary>
		/// 生成一个可以传递的"input"类型的参数。
		/// </summary>
		/// <param name="paramName">参数的名称。(@name)</param>
		/// <param name="Size">参数的值的类型的长度。</param>
		/// <param name="DbType">参数的值的类型。</param>
		/// <param name="Value">参数的值。</param>
		/// <returns>合成后的参数。</returns>
		public static OleDbParameter MakeInputParam(String paramName, OleDbType dbType, Int32 Size, Object Value)
		{
			OleDbParameter parameter;

			// A Size of zero or less uses the constructor without a size, leaving the length to
			// the provider.
			if (Size > 0) parameter = new OleDbParameter(paramName, dbType, Size);
			else parameter = new OleDbParameter(paramName, dbType);

			parameter.Direction = ParameterDirection.Input;
			parameter.Value = Value;
			return parameter;
		}

		/// <summary>
		/// 为数据库查询准备一个Command。
		/// </summary>
		/// <param name="cmd">Command。</param>
		/// <param name="conn">数据库连接。</param>
		/// <param name="trans">事务。</param>
		/// <param name="cmdType">Command类型Like：CommandType.StoredProcedure。</param>
		/// <param name="cmdText">命令字符串Like：stockBookAdd。</param>
		/// <param name="cmdParms">一组参数。</param>
		private static void _PrepareCommand(OleDbCommand cmd, OleDbConnection conn, OleDbTransaction trans, CommandType cmdType, string cmdText, OleDbParameter[] cmdParms)
		{
			// Opens the connection only if it is not already open, so a connection the caller
			// opened earlier is reused.
			if (conn.State != ConnectionState.Open) conn.Open();
			cmd.Connection = conn;
			cmd.CommandText = cmdText;
			if (trans != null) cmd.Transaction = trans;
			cmd.CommandType = cmdType;
			// 为这一次数据库查询准备参数。
			if (cmdParms != null)
			{
				foreach (OleDbParameter parameter in cmdParms)
					cmd.Parameters.Add(parameter);
			}
		}

		/// <summary>
		/// 向ConnString_Static数据库发送一组sql脚本(使用事物执行)。
		/// </summary>
		/// <param name="strSQLs">sql脚本。</param>
		/// <returns>成功返回0。失败则抛出异常，中断剩余操作。</returns>
		public static int ExecuteSqls(string[] strSQLs)
		{
			// Always uses the shared ConnString; there is no overload that takes another
			// connection string.
			OleDbConnection conn = new OleDbConnection(_ConnString);
			OleDbCommand cmd = new OleDbCommand();
			try
			{
				conn.Open();
			}
			catch (OleDbException myException)
			{
				// An open failure is rethrown as a plain Exception that keeps only the message.
				throw new Exception(myException.Message);
			}
			OleDbTransaction myTrans = conn.BeginTransaction();// 开启事物
			try
			{
				cmd.Connection = conn;
				cmd.Transaction = myTrans;
				foreach (string strSQL in strSQLs)
				{
					// A single command is reused for the whole batch, and each statement replaces
					// its CommandText; no parameters are supported.
					cmd.CommandText = strSQL;
					cmd.ExecuteNonQuery();
				}
				myTrans.Commit();
				return 0;
			}
			catch (OleDbException myException)
			{
				// The first OleDbException rolls back the whole batch and the remaining statements
				// are skipped. Other exception types bypass the rollback, but the finally block
				// still disposes the command and closes the connection.
				myTrans.Rollback();
				throw new Exception(myException.Message);
			}
			finally
			{
				cmd.Dispose();
				conn.Close();
			}
		}
	}
}
