using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using ElviBex;


namespace CommonCore
{
	public class ContentEdit : GenericBaseClass
	{
		/// <summary>
		/// Table name, equal to the column name given to the constructor; it is concatenated into
		/// every SQL statement.
		/// </summary>
		string _dbTable;
		/// <summary>
		/// Written to sys_opUser on insert and update; set to "admin" when the constructor receives
		/// an empty user name.
		/// </summary>
		string _userName;
		/// <summary>
		/// Shared by every method, which open it and close it around a single command, so calls on
		/// one instance must not overlap.
		/// </summary>
		SqlConnection conn;

		XmlDom _columnDom;
		/// <summary>
		/// The selected column element; its fields/field children define the columns and its
		/// parames children hold options such as isSingleLine.
		/// </summary>
		XmlDomNode _columnXdn;

		// 将创建一条新记录的状态
		bool _isRecordNew;

		// 当前记录的id
		int _recordId;

		public ContentEdit( string columnName, string connStr, string userName, string ColumnXmlCopy )
		{
			_isReady = false;
			if( columnName == "" || connStr == "" || ColumnXmlCopy == "" ) return;

			_columnDom = new XmlDom();
			_columnDom.LoadXml( ColumnXmlCopy );
			if( !_columnDom.IsReady ) return;

			_columnXdn = _columnDom.GetNode( "//column[@name='" + columnName + "']" );
			if (_columnXdn == null )
			{
				return;
			}

			// Only created here; nothing opens it until a read or write call.
			conn = new SqlConnection( connStr );

			if( userName == "" ){
				_userName = "admin";
			}else{
				_userName = userName;
			}

			_dbTable = columnName;

			_isReady = true;
		}



		// recordId = -1 ，当做创建全新记录处理
		public DataTable ReadOneRecord( int recordId )
		{
			// -1 means "prepare a new record"; any value below -1, or an instance that is not
			// ready, yields null.
			if( recordId < -1 || !_isReady ) return null;

			XmlDomNode xdn = _columnXdn.GetNode( "fields" );
			if (xdn == null )
            {
                return null;
            }

			// One row per field element, with the four listed attributes as columns; an empty
			// field list gives null.
			DataTable ddt = xdn.ReadTable( "field", "name,title,type,isSys" );
            if (ddt == null || ddt.Rows.Count < 1 )
            {
                return null;
            }

            // 在 按字段定义好的表结构中加一个value字段
            Todo.AddDataCol("value", ddt);

            Todo.DebugOut("ReadOneRecord    recordId=" + recordId );

            // 因为外部没有数据库结构，这里对数据库格式没有要求，数据表名也就未限制，来自COLUMN定义，提供对指定displayname的查询
            if (recordId == -1)
			{
                // 简单如实返回就可以, 不需要执行任何操作
				_isRecordNew = true;
				// WriteRecord will now insert, and the value column is returned unfilled.
				_recordId = -1;
                return ddt;
            }

            _isRecordNew = false;
            // Kept for WriteRecord, which updates this sys_id.
            _recordId = recordId;
            string dbquery = "select * from " + _dbTable + " where sys_id= " + recordId;

			DataTable cDt = null;
			DataRow cDr = null;
			try
			{
				// Open sits inside the try so that a failed connection also returns null; finally
				// closes the connection either way.
				conn.Open();

				SqlDataAdapter da = new SqlDataAdapter( dbquery, conn );
				cDt = new DataTable();
				da.Fill( cDt );
                Todo.DebugOut("ReadOneRecord    contDt.Rows=" + cDt.Rows.Count);
			}
			catch (Exception e)
			{
				Todo.DebugOut( "ReadOneRecord 读取数据库出现异常: " + e.Message );
				return null;
			}
			finally
			{
				conn.Close();
			}

			if (cDt == null || cDt.Rows.Count < 1 )
			{
                Todo.DebugOut("ReadOneRecord      contDt.Rows.Count=" + cDt.Rows.Count);

				// With no matching row, only sys_id 1 continues, and then only if the column sets
				// isSingleLine to true.
				if (recordId != 1)
				{
					return null;
				}

				bool isSingleLine = false;
				xdn = _columnXdn.GetNode( "parames/parame[@name='isSingleLine']" );
				if (xdn != null )
				{
					isSingleLine = Todo.ToBool( xdn.GetAttr( "value" ) );
				}

                Todo.DebugOut("ReadOneRecord      isSingleLine=" + isSingleLine );
				if (!isSingleLine )
				{
					return null;
				}

				// 如果没有数据，且id=1, isSingleLine=true, 就创建一条空信息返回也可以
				AddRecord(ddt);
				return ddt;
			}

			// Only the first matching row is used.
			cDr = cDt.Rows[0];

			string nameOne;
            foreach (DataRow dr in ddt.Rows)
            {
                nameOne = Todo.Get("name", dr);
                // Each field takes its value from the result column of the same name.
                dr["value"] = Todo.Get(nameOne, cDr);
            }

            return ddt;
		}


		// isFullMode    true 完整显示. false 简单形式显示
		public DataTable ReadAllRecords( bool isFullMode )
		{
			// isFullMode true lists every field except text bodies; false keeps non-system fields
			// plus fields typed sys_id.
			if( !_isReady ) return null;

			StringBuilder cols = new StringBuilder( 50 );
			XmlNodeList xnl = _columnXdn.GetNodes( "fields/field" );
			string name; string typ; string title; bool isSys;
			foreach( XmlNode xn in xnl )
			{
				name = XmlDom.GetAttr( "name", xn );
				typ = XmlDom.GetAttr( "type", xn );
				title = XmlDom.GetAttr( "title", xn );
				isSys = Todo.ToBool( XmlDom.GetAttr("isSys", xn) );

                // TextBlock and HyperText fields never appear in the listing, in either mode.
                if (typ == "TextBlock" || typ == "HyperText")
                {
                    continue;
                }

                if( isFullMode || !isSys || typ == "sys_id" )
                {
                    // Aliased by title, so the result columns carry the field titles.
                    cols.Append( name + " as " + title + ", " );
                }
			}

			string cname = cols.ToString();
			if( cname.Length < 1 ) return null;
			// Drops the trailing ", "; e.g. "a as A, b as B, " becomes "a as A, b as B".
			cname = cname.Substring( 0, cname.Length - 2 );

			string dbquery = "select " + cname + " from " + _dbTable;

            DataTable cDt = null;
            try
            {
                conn.Open();

                SqlDataAdapter da = new SqlDataAdapter(dbquery, conn);
                cDt = new DataTable();
                da.Fill(cDt);
            }
            catch (Exception e)
            {
                Todo.DebugOut("ReadAllRecords 读取数据库出现异常: " + e.Message);
                return null;
            }
			finally
			{
				conn.Close();
			}

            // 根据是否包含隐藏字段进行一个处理
            if (cDt.Columns["隐藏控制"] != null)
            {
                Todo.AddDataCol("显示", cDt);
                cDt.Columns["显示"].SetOrdinal(0);

                string showHidden;
                foreach (DataRow dr in cDt.Rows)
                {
                    showHidden = Todo.Get("隐藏控制", dr);
                    if (showHidden == "-1")
                    {
                        dr["显示"] = "隐藏";
                    }
                    else
                    {
                        dr["显示"] = "";
                    }
                }
            }

            return cDt;
		}


		/// <summary>
		/// Before any ReadOneRecord call, _isRecordNew is false and _recordId is 0, so this updates
		/// sys_id=0.
		/// </summary>
		public bool WriteRecord( DataTable contDt )
		{
			if( !_isReady )
			{
				return false;
			}

            if (_isRecordNew)
            {
                return AddRecord(contDt);
            }
            else
            {
				return UpdateRecord( _recordId, contDt );
            }
		}




		public bool AddRecord( DataTable contDt )
		{
            if (!_isReady || contDt == null || contDt.Rows.Count < 1)
            {
                return false;
            }

			bool result;
			StringBuilder cols = new StringBuilder( 30 );
			StringBuilder vals = new StringBuilder( 30 );
			List<SqlParameter> parameters = new List<SqlParameter>();

			string name, val, typ; bool isSys;
			foreach( DataRow dr in contDt.Rows )
			{
				name = Todo.Get( "name", dr );
				val = Todo.Get( "value", dr );
				typ = Todo.Get( "type", dr );
				isSys = Todo.ToBool( Todo.Get( "isSys", dr ) );

				if(  !isSys )
				{
					// Named from the current count, so the names run @p0, @p1, … without repeats.
					string paramName = "@p" + parameters.Count;
					cols.Append( name + ", " );
					vals.Append( paramName + ", " );
					parameters.Add( new SqlParameter( paramName, (object)val ?? DBNull.Value ) );
				}
			}

			// The operation time and user are always set, whatever contDt holds.
			cols.Append( "sys_opTime,sys_opUser" );
			vals.Append( "getdate(), @opUser" );
			parameters.Add( new SqlParameter( "@opUser", (object)_userName ?? DBNull.Value ) );

			string dbquery =
				"insert into " + _dbTable + " ( " +
				cols.ToString() + " ) values ( " +
				vals.ToString() + " )";

			try
			{
				// The command is built before Open; Open stays inside the try, so a connection
				// failure returns false.
				SqlCommand cmd = new SqlCommand( dbquery, conn );
				cmd.Parameters.AddRange( parameters.ToArray() );
				conn.Open();
				cmd.ExecuteNonQuery();

                result = true;
            }
            catch (Exception e)
			{
				Todo.DebugOut( "ContentEdit.AddRecord   数据库操作异常：" + e.Message );
				result = false;
			}
            finally
            {
                conn.Close();
            }

            return result;
		}


		/// <summary>
		/// Uses the same non-system filter as AddRecord to build a SET list. It returns true only
		/// when at least one row changes, so an absent sys_id gives false.
		/// </summary>
		public bool UpdateRecord( int recordId, DataTable contDt )
		{
            if( !_isReady || contDt == null || contDt.Rows.Count < 1 )
            {
                return false;
            }

			StringBuilder setCols = new StringBuilder( 60 );
			List<SqlParameter> parameters = new List<SqlParameter>();
			string name, val, typ; bool isSys;
			foreach( DataRow dr in contDt.Rows )
			{
				name = Todo.Get( "name", dr );
				val = Todo.Get( "value", dr );
				typ = Todo.Get( "type", dr );
				isSys = Todo.ToBool( Todo.Get( "isSys", dr ) );

				// 系统字段不写入
				if(  !isSys )
				{
					string paramName = "@p" + parameters.Count;
					setCols.Append( name + "=" + paramName + ", " );
					parameters.Add( new SqlParameter( paramName, (object)val ?? DBNull.Value ) );
				}
			}
			// Appended last and without a trailing comma, so it also closes the list built above.
			setCols.Append( "sys_opTime=getdate(), sys_opUser=@opUser" );
			parameters.Add( new SqlParameter( "@opUser", (object)_userName ?? DBNull.Value ) );

			string dbquery =
				"update " + _dbTable +
				" set " + setCols.ToString() +
				" where sys_id=" + recordId + ";";

			int result;
			try
			{
				conn.Open();
				Todo.DebugOut( "UpdateRecord   Dbquery=" + dbquery );
				SqlCommand cmd = new SqlCommand(dbquery, conn);
				cmd.Parameters.AddRange( parameters.ToArray() );
				result = cmd.ExecuteNonQuery();
				if( result > 0)
				{
					return true;
				}
			}
			catch (Exception e)
			{
				Todo.DebugOut( "ContentEdit.UpdateRecord    数据库操作异常：" + e.Message );
			}
			finally
			{
				conn.Close();
			}
			return false;
		}



		// 根据名称，隐藏或者显示指定Id的行
		public bool ShowOrHide( ArrayList array, bool isHide )
		{
			// Sets sys_hidden to -1 (hidden) or 0 for every id in the list, with each id bound as
			// a parameter.
			if( array.Count < 1 || !_isReady )
			{
				return false;
			}

			int hideFlag = 0; // 非隐藏
			if( isHide )
			{
				hideFlag = -1; // 隐藏
			}

			List<SqlParameter> parameters = new List<SqlParameter>();
			string dbquery = "update " + _dbTable + " set sys_hidden=" + hideFlag + " where ";
			for( int i = 0; i < array.Count; i ++ )
			{
				// Example: ids [3,7] give "where sys_id=@id0 or sys_id=@id1 or ", and the next
				// step trims that.
				dbquery = dbquery + "sys_id=@id" + i + " or ";
				parameters.Add( new SqlParameter( "@id" + i, array[i] ?? DBNull.Value ) );
			}
			// Removes the final " or " (four characters).
			dbquery = dbquery.Substring( 0, dbquery.Length - 4 );

			SqlCommand cmd = new SqlCommand();
			cmd.CommandType = CommandType.Text;
			cmd.Connection = conn;
			cmd.Parameters.AddRange( parameters.ToArray() );

			try
			{
				cmd.Connection.Open();
				cmd.CommandText = dbquery;
				int chg = cmd.ExecuteNonQuery();
				Todo.DebugOut( "ContentEdit.ShowOrHide   操作行数：" + chg );
                // True when any listed row changed, even if some ids matched nothing.
                if (chg >= 1)
                {
                    return true;
                }
            }
            catch (Exception e)
			{
				Todo.DebugOut( "ContentEdit.ShowOrHide   数据库操作异常：" + e.Message );
			}
			finally
			{
				cmd.Connection.Close();
			}
 			return false;
		}

		// 根据名称，删除指定Id的行
		public bool Delete( ArrayList array )
		{
			// Deletes every row whose sys_id is in the list, using the same OR-chain as
			// ShowOrHide.
			if( array.Count < 1 || !_isReady )
			{
				return false;
			}

			List<SqlParameter> parameters = new List<SqlParameter>();
			string dbquery = "delete from " + _dbTable + " where ";
			for( int i = 0; i < array.Count; i ++ )
			{
				dbquery = dbquery + "sys_id=@id" + i + " or ";
				parameters.Add( new SqlParameter( "@id" + i, array[i] ?? DBNull.Value ) );
			}
			// Removes the final " or ".
			dbquery = dbquery.Substring( 0, dbquery.Length - 4 );

			SqlCommand cmd = new SqlCommand();
			cmd.CommandType = CommandType.Text;
			cmd.Connection = conn;
			cmd.Parameters.AddRange( parameters.ToArray() );

			try
			{
				cmd.Connection.Open();
				cmd.CommandText = dbquery;
				int chg = cmd.ExecuteNonQuery();
				Todo.DebugOut( "ContentEdit.Delete   操作行数：" + chg );
                if (chg >= 1)
                {
                    return true;
                }
            }
            catch (Exception e)
			{
				Todo.DebugOut( "ContentEdit.Delete   数据库操作异常：" + e.Message );
			}
			finally
			{
				cmd.Connection.Close();
			}
 			return false;
		}
	}
}
