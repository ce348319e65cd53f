using System;
using System.Data;
using System.Net;
using System.Text;
using System.Collections.Specialized;

namespace Allavia.Quick {
    /// <summary>
    /// 转换与调试输出：沿用 ElviBex.Todo
    /// </summary>
    public class Todo : ElviBex.Todo {
        /// <summary>
        /// 将字符串安全地转换为 float，为空或非数字时返回 defaultValue
        /// </summary>
        public static float ToFloat( string value, float defaultValue ) {
            float result;
            if( float.TryParse( value, out result ) ) {
                return result;
            }
            return defaultValue;
        }
        /// <summary>
        /// 是否是一个 IP 地址
        /// </summary>
        public static bool IsIP( string ip ) {
            IPAddress addr;
            return ip != null && IPAddress.TryParse( ip.Trim(), out addr );
        }
    }

    /// <summary>
    /// DataRow / NameValueCollection / StringDictionary / DataTable 操作：沿用 ElviBex.Todo
    /// </summary>
    public class DataDo : ElviBex.Todo {
        /// <summary>
        /// 向 DataTable 中添加一个字符串列
        /// </summary>
        public static bool AddDataCol( DataTable dt, string colName ) {
            return AddDataCol( colName, dt );
        }
        /// <summary>
        /// 向 DataTable 中添加一个指定类型的列
        /// </summary>
        public static bool AddDataCol( DataTable dt, string colName, Type colType ) {
            try {
                if( dt == null || colName == "" ) {
                    return false;
                }
                dt.Columns.Add( colName, colType );
                return true;
            }
            catch( Exception ex ) {
                DebugOut( "Add Data Col '" + colName + "' Error: " + ex.Message );
                return false;
            }
        }
        /// <summary>
        /// 取 DataRow Bool 值
        /// </summary>
        public static bool GetBool( string name, DataRow dr ) {
            return Get( name, dr ).ToLower() == "true";
        }
        /// <summary>
        /// 取 StringDictionary Bool 值
        /// </summary>
        public static bool GetBool( string name, StringDictionary sd ) {
            return Get( name, sd ).ToLower() == "true";
        }
        /// <summary>
        /// 取 DataRow Int 值，非数字时为 0
        /// </summary>
        public static int GetInt( string name, DataRow dr ) {
            return ToInt32( Get( name, dr ) );
        }
        /// <summary>
        /// 将 DataTable 转换成 json：allRows 为 false 时只取第一行（一个对象），否则为所有行的数组
        /// </summary>
        public static StringBuilder DataTableToJson( DataTable dt, bool allRows ) {
            StringBuilder sb = new StringBuilder();
            if( allRows ) sb.Append( "[" );
            for( int r = 0; dt != null && r < dt.Rows.Count && ( allRows || r < 1 ); r++ ) {
                if( r > 0 ) sb.Append( "," );
                sb.Append( "{" );
                for( int c = 0; c < dt.Columns.Count; c++ ) {
                    if( c > 0 ) sb.Append( "," );
                    sb.Append( "\"" ).Append( JsonText( dt.Columns[c].ColumnName ) ).Append( "\":\"" );
                    sb.Append( JsonText( dt.Rows[r][c].ToString() ) ).Append( "\"" );
                }
                sb.Append( "}" );
            }
            if( allRows ) sb.Append( "]" );
            return sb;
        }
        private static string JsonText( string value ) {
            return value.Replace( "\\", "\\\\" ).Replace( "\"", "\\\"" ).Replace( "\r", "\\r" ).Replace( "\n", "\\n" );
        }
    }

    /// <summary>
    /// 文件操作：沿用 ElviBex.FileDo
    /// </summary>
    public class FileDo : ElviBex.FileDo {
    }
}
