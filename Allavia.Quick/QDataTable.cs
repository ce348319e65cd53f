using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace Allavia.Quick {
    /// <summary>
    /// 简易的操作 DataTable
    /// </summary>
    public class QDataTable {
        /// <summary>
        /// 源数据
        /// </summary>
        public DataTable Source { get { return _Dt; } }
        private DataTable _Dt = null;
        /// <summary>
        /// 初始化： 给出 DataTable对象
        /// </summary>
        /// <param name="dt"></param>
        public QDataTable( DataTable dt ) {
            _Dt = dt;
        }
        /// <summary>
        /// 初始化： 创建一个空的表
        /// </summary>
        public QDataTable() {
            _Dt = new DataTable();
        }
        /// <summary>
        /// 初始化： 创建一个空的表，并给定列
        /// </summary>
        /// <param name="colNameList">以逗号隔开</param>
        public QDataTable( string colNameList ) {
            _Dt = DataDo.CreateDataTableBy( colNameList );
        }
        /// <summary>
        /// 增加一列, 类型与数据一样
        /// </summary>
        /// <param name="colName"></param>
        public bool AddColumn( string colName ) {
            return DataDo.AddDataCol( _Dt, colName );
        }
        /// <summary>
        /// 增加一列, 明确类型,存储数据时会自动转换
        /// </summary>
        /// <param name="colName"></param>
        /// <param name="colTyp"></param>
        public bool AddColumn( string colName, Type colTyp ) {
            return DataDo.AddDataCol( _Dt, colName, colTyp );
        }
        /// <summary>
        /// 将本表的第一行转换成 json 字符串
        /// </summary>
        /// <returns></returns>
        public System.Text.StringBuilder ToJson() {
            return DataDo.DataTableToJson( _Dt, false );
        }
        /// <summary>
        /// 访问表格的第一行
        /// </summary>
        /// <param name="colName"></param>
        /// <returns></returns>
        public object this[string colName] {
            get { 
                if( _Dt == null || _Dt.Rows == null || _Dt.Rows.Count < 1 ) return null;
                return _Dt.Rows[0][colName];
            }
            set {
                if( _Dt == null || _Dt.Rows == null || _Dt.Columns == null ) return;
                if( _Dt.Columns.Contains(colName)==false ) {
                    AddColumn(colName);
                }
                if( _Dt.Rows.Count < 1 ) {
                    _Dt.Rows.Add( _Dt.NewRow() );
                }
                _Dt.Rows[0][colName] = value;
            }
        }

        /// <summary>
        /// 获得 string 类型
        /// </summary>
        /// <param name="colName"></param>
        /// <returns></returns>
        public string Get( string colName ) {
            if( this[colName]==null ) return null;
            return this[colName].ToString();
        }

        /// <summary>
        /// 获得 int 类型
        /// </summary>
        /// <param name="colName"></param>
        /// <returns></returns>
        public int GetInt( string colName ) {
            return GetInt( colName, 0 );
        }
        /// <summary>
        /// 获得 int 类型
        /// </summary>
        /// <param name="colName"></param>
        /// <param name="defValue"></param>
        /// <returns></returns>
        public int GetInt( string colName, int defValue ) {
            object val = this[colName];
            if( val==null ) return defValue;
            if( val is int ) return (int)val;
            return Todo.ToInt32( val.ToString(), defValue );
        }
        /// <summary>
        /// 获得 bool 类型
        /// </summary>
        /// <param name="colName"></param>
        /// <returns></returns>
        public bool GetBool( string colName ) {
            return GetBool( colName, false );
        }
        /// <summary>
        /// 获得 bool 类型
        /// </summary>
        /// <param name="colName"></param>
        /// <param name="defValue"></param>
        /// <returns></returns>
        public bool GetBool( string colName, bool defValue ) {
            object val = this[colName];
            if( val == null ) return defValue;
            if( val is Boolean ) return (bool)val;
            return Todo.ToBool( val.ToString(), defValue );
        }
        /// <summary>
        /// 获得 Float 类型
        /// </summary>
        /// <param name="colName"></param>
        /// <returns></returns>
        public float GetFloat( string colName ) {
            return GetFloat( colName, 0.0f );
        }
        /// <summary>
        /// 获得 Float 类型
        /// </summary>
        /// <param name="colName"></param>
        /// <param name="defValue"></param>
        /// <returns></returns>
        public float GetFloat( string colName, float defValue ) {
            object val = this[colName];
            if( val == null ) return defValue;
            if( val is float ) return (float)val;
            return Todo.ToFloat( val.ToString(), defValue );
        }
    }
}
