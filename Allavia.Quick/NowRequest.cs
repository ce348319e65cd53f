using System;
using System.Web;
using System.Web.UI;
using System.Web.SessionState;

namespace Allavia.Quick {
    /// <summary>
    /// 常用请求操作
    /// </summary>
    public static class NowRequest {
        /// <summary>
        /// 获取值的个数
        /// </summary>
        public static int ParameCount {
            get{
                // Counts the keys in both collections added together, so a name sent in both
                // QueryString and Form counts twice.
                return HttpContext.Current.Request.Form.Count + HttpContext.Current.Request.QueryString.Count;
            }
        }
        /// <summary>
        /// 获取Form值的个数
        /// </summary>
        public static int FormCount {
            get{
                return HttpContext.Current.Request.Form.Count;
            }
        }
        /// <summary>
        /// 获取QueryString值的个数
        /// </summary>
        public static int QueryCount {
            get{
                return HttpContext.Current.Request.QueryString.Count;
            }
        }
        /// <summary>
        /// 获取指定QueryString名称的字符串值
        /// </summary>
        /// <param name="strName">QueryString名称</param>
        /// <returns>返回相应值</returns>
        public static string GetQuery(string strName)
        {
            // A missing key becomes "", so callers never need a null check.
            if(HttpContext.Current.Request.QueryString[strName] == null){
                return "";
            }
            return HttpContext.Current.Request.QueryString[strName];
        }
        
        /// <summary>
        /// 获取指定Form名称的字符串值
        /// </summary>
        /// <param name="strName">Form名称</param>
        /// <returns>返回相应值</returns>
        public static string GetForm(string strName)
        {
            // Same contract as GetQuery, applied to posted form fields.
            if(HttpContext.Current.Request.Form[strName] == null)
            {
                return "";
            }
            return HttpContext.Current.Request.Form[strName];
        }
        /// <summary>
        /// 获取指定名称的字符串值, 先取 QueryString 再取 Form
        /// </summary>
        /// <param name="strName">名称</param>
        /// <returns>返回相应值</returns>
        public static string Get(string strName)
        {
            // QueryString wins, but an empty query value also falls through. For example, "?id="
            // with a posted id of 5 returns "5".
            string val = GetQuery( strName );
            if( string.IsNullOrEmpty(val) ) {
                return GetForm( strName );
            }
            return val;
        }
        /// <summary>
        /// 获取指定名称的字符串值, 先取 QueryString 再取 Form
        /// </summary>
        /// <param name="strName">名称</param>
        /// <param name="isLower">QueryString 的值是否去空格并转为小写</param>
        /// <returns>返回相应值</returns>
        public static string Get( string strName, bool isLower ) {
            // When the form fallback is used, isLower has no effect, because the form value is
            // returned exactly as posted.
            string val = GetQuery( strName );
            if( string.IsNullOrEmpty( val ) ) {
                return GetForm( strName );
            }
            if( isLower == false ) return val;
            if( val == null || val == "" ) return "";
            // Only a non-empty query value reaches here. For example, " ABC " becomes "abc".
            return val.Trim().ToLower();
        }
        /// <summary>
        /// 获取指定QueryString名称的值的int类型
        /// </summary>
        /// <param name="strName">QueryString名称</param>
        /// <param name="defValue">默认的int值</param>
        /// <returns>返回整数</returns>
        public static int GetQueryInt( string strName, int defValue )
        {
            return Todo.ToInt32( HttpContext.Current.Request.QueryString[strName] , defValue );
        }
        /// <summary>
        /// 获取指定Form名称的值的int类型
        /// </summary>
        /// <param name="strName">Form名称</param>
        /// <param name="defValue">默认的int值</param>
        /// <returns>返回整数</returns>
        public static int GetFormInt( string strName, int defValue )
        {
            // Same as GetQueryInt, reading the posted form instead.
            return Todo.ToInt32( HttpContext.Current.Request.Form[strName], defValue );
        }
        /// <summary>
        /// 获取指定名称的值的int类型
        /// </summary>
        /// <param name="strName">名称</param>
        /// <returns>返回整数</returns>
        public static int GetInt(string strName) {
            // Uses 0 as the default, so a query value of 0 also triggers the form lookup in the
            // overload below.
            return GetInt( strName, 0 );
        }
        /// <summary>
        /// 获取指定名称的值的int类型
        /// </summary>
        /// <param name="strName">名称</param>
        /// <param name="defValue">默认的int值</param>
        /// <returns>返回整数</returns>
        public static int GetInt(string strName, int defValue)
        {
            int val = GetQueryInt( strName, defValue );
            // Absence is detected by comparing with defValue, so a query value equal to the
            // default looks the same as a missing one, and Form is then consulted. For example,
            // GetInt("p", 0) with ?p=0 and a posted p=3 returns 3.
            if( val == defValue ) {
                return GetFormInt( strName, defValue );
            }
            return val;
        }
        /// <summary>
        /// 获取指定QueryString名称的值的Float类型
        /// </summary>
        /// <param name="strName">QueryString名称</param>
        /// <param name="defValue">默认的Float值</param>
        /// <returns>返回浮点数</returns>
        public static float GetQueryFloat( string strName, float defValue )
        {
            return Todo.ToFloat( HttpContext.Current.Request.QueryString[strName], defValue );
        }
        /// <summary>
        /// 获取指定Form名称的值的Float类型
        /// </summary>
        /// <param name="strName">Form名称</param>
        /// <param name="defValue">默认的Float值</param>
        /// <returns>返回浮点数</returns>
        public static float GetFormFloat( string strName, float defValue )
        {
            return Todo.ToFloat( HttpContext.Current.Request.Form[strName], defValue );
        }
        /// <summary>
        /// 获取指定名称的值的Float类型
        /// </summary>
        /// <param name="strName">名称</param>
        /// <returns>返回浮点数</returns>
        public static float GetFloat(string strName) {
            // Delegates with a default of 0.0f, so a query value of exactly 0 falls through to the
            // form.
            return GetFloat( strName, 0.0f );
        }

        /// <summary>
        /// 获取指定名称的值的Float类型
        /// </summary>
        /// <param name="strName">名称</param>
        /// <param name="defValue">默认的Float值</param>
        /// <returns>返回浮点数</returns>
        public static float GetFloat(string strName, float defValue)
        {
            float val = GetQueryFloat( strName, defValue );
            // Exact float equality against defValue decides whether Form is read, following the
            // same rule as GetInt.
            if( val == defValue ) {
                return GetFormFloat( strName, defValue );
            }
            return val;
        }

        /// <summary>
        /// 获取指定 Get 名称的值的bool类型
        /// </summary>
        /// <param name="strName">Get 名称</param>
        /// <param name="defValue">默认的bool值</param>
        /// <returns>返回布尔值</returns>
        public static bool GetQueryBool( string strName, bool defValue )
        {
            return Todo.ToBool( HttpContext.Current.Request.QueryString[strName], defValue );
        }
        /// <summary>
        /// 获取指定 Post 名称的值的bool类型
        /// </summary>
        /// <param name="strName">Post 名称</param>
        /// <param name="defValue">默认的bool值</param>
        /// <returns>返回布尔值</returns>
        public static bool GetFormBool( string strName, bool defValue )
        {
            return Todo.ToBool( HttpContext.Current.Request.Form[strName], defValue );
        }
        /// <summary>
        /// 获取 bool 类型的值
        /// </summary>
        /// <param name="strName"></param>
        /// <returns></returns>
        public static bool GetBool(string strName) {
            // Default false: only a query value that converts to true stops the fallback to Form.
            return GetBool( strName, false );
        }
        /// <summary>
        /// 获取指定 Post 或者 Get 名称的值的bool类型
        /// </summary>
        /// <param name="strName">Post 或者 Get 名称</param>
        /// <param name="defValue">默认的bool值</param>
        /// <returns>返回布尔值</returns>
        public static bool GetBool(string strName, bool defValue)
        {
            bool val = GetQueryBool( strName, defValue );
            // With only two possible results, any query value equal to defValue, or a missing one,
            // sends the lookup to Form.
            if( val == defValue ) {
                return GetFormBool( strName, defValue );
            }
            return val;
        }


        /// <summary>
        /// HttpRequest _ 缩写对象
        /// </summary>
        public static System.Web.HttpRequest _ {
            // Returns the current HttpRequest. IsPostMode reads the method through it.
            get{ return System.Web.HttpContext.Current.Request; }
        }

        /// <summary>
        /// 获取或第一次是否以POST方式提交页面
        /// </summary>
        public static bool IsPostMode {
            // Exact, case-sensitive comparison with "POST".
            get { return _.HttpMethod.Equals("POST"); }
        }
        /// <summary>
        /// 获取或第一次是否以GET方式提交页面
        /// </summary>
        public static bool IsGetMode {
            // Exact, case-sensitive comparison with "GET".
            get { return HttpContext.Current.Request.HttpMethod.Equals("GET"); }
        }
        /// <summary>
        /// 获取或第一次是否是通过一个浏览器直接进入此页
        /// </summary>
        public static bool IsBrowserGet {
            get {
                // Each entry is matched as a substring of the lower-cased Browser.Type, and the
                // first hit returns true. For example, "IE8" lower-cases to "ie8", which contains
                // "ie".
                string[] browserList ={ "ie", "opera", "netscape", "mozilla", "konqueror", "firefox" };
                string strType = HttpContext.Current.Request.Browser.Type.ToLower();
                for( int i = 0; i < browserList.Length; i++ )
                    if( strType.IndexOf( browserList[i] ) >= 0 )
                        return true;
                return false;
            }
        }
        /// <summary>
        /// 获取或第一次是否是通过一个显示声明的搜索引擎进入此页
        /// </summary>
        public static bool IsSearchEnginesGet {
            get {
                // Without a referrer there is nothing to match, so this returns false before the
                // list is scanned.
                if( HttpContext.Current.Request.UrlReferrer == null )
                    return false;
                string[] searchEngineList ={ "google", "yahoo", "msn", "baidu", "sogou", "sohu", "sina", "163", "lycos", "tom", "yisou", "iask", "soso", "gougou", "zhongsou" };
                // Substring test against the whole lower-cased referrer URL, including its path
                // and query. A referrer whose query contains "163" therefore also matches.
                string strUrl = HttpContext.Current.Request.UrlReferrer.ToString().ToLower();
                for( int i = 0; i < searchEngineList.Length; i++ )
                    if( strUrl.IndexOf( searchEngineList[i] ) >= 0 )
                        return true;
                return false;
            }
        }
        /// <summary>
        /// 获取指定Request.ServerVariables名称的字符串值
        /// </summary>
        /// <param name="strName">Request.ServerVariables名称</param>
        /// <returns>返回相应值</returns>
        public static string GetServerString(string strName)
        {
            // A missing server variable becomes "".
            if(HttpContext.Current.Request.ServerVariables[strName] == null)
            {
                return "";
            }
            return HttpContext.Current.Request.ServerVariables[strName].ToString();
        }

        /// <summary>
        /// 获得引用的源 URL
        /// </summary>
        public static string UrlReferrer {
            get {
                string nRtn = null;
                // When UrlReferrer is null, calling ToString throws; the empty catch swallows
                // that, leaving nRtn null so the property returns "".
                try { nRtn = System.Web.HttpContext.Current.Request.UrlReferrer.ToString(); }
                catch { }
                if( nRtn == null ) return "";
                return nRtn;
            }
        }
        /// <summary>
        /// 返回域名，非默认端口时带端口，例 127.0.0.1:88
        /// </summary>
        /// <remarks>2011-3-15</remarks>
        public static string FullHost {
            get {
                HttpRequest _r = HttpContext.Current.Request;
                if( !_r.Url.IsDefaultPort ) {
                    return string.Format( "{0}:{1}", _r.Url.Host, _r.Url.Port.ToString() );
                }
                return _r.Url.Host;
            }
        }
        /// <summary>
        /// 返回域名，例 127.0.0.1
        /// </summary>
        /// <remarks>2011-3-15</remarks>
        public static string Host {
            get {
                // Host only, never the port.
                return System.Web.HttpContext.Current.Request.Url.Host;
            }
        }
        /// <summary>
        /// 返回原始路径，例： /index.aspx?a=1
        /// </summary>
        /// <remarks>2011-3-15</remarks>
        public static string RawUrl {
            get {
                // Path plus query exactly as requested, without scheme or host.
                return System.Web.HttpContext.Current.Request.RawUrl;
            }
        }
        /// <summary>
        /// 返回完整地址，例： http://127.0.0.1/index.aspx?a=1
        /// </summary>
        /// <remarks>2011-3-15</remarks>
        public static string Url {
            get {
                return System.Web.HttpContext.Current.Request.Url.ToString();
            }
        }

        /// <summary>
        /// 客户端 IP
        /// </summary>
        public static string ClientIP {
            get {
                HttpRequest _r = HttpContext.Current.Request;
                // REMOTE_ADDR is tried first and UserHostAddress only when that is empty.
                string _ip = _r.ServerVariables["REMOTE_ADDR"];
                if( string.IsNullOrEmpty(_ip) ) {
                    _ip = _r.UserHostAddress;
                }
                if( string.IsNullOrEmpty(_ip) || Todo.IsIP(_ip)==false ) {
                    return "127.0.0.1";
                }
                return _ip;
            }
        }

        /// <summary>
        /// 取得访问URL上的页面名称, 转为小写
        /// </summary>
        public static string PageName {
            get {
                string name = System.Web.HttpContext.Current.Request.Url.AbsolutePath;
                // Takes the segment after the last '/' and lower-cases it. For example,
                // "/dir/Index.aspx" gives "index.aspx", while a path ending in "/" gives "".
                return name.Split( '/' )[name.Split( '/' ).Length - 1].ToLower();
            }
        }
        /// <summary>
        /// 保存文件
        /// </summary>
        /// <param name="path">保存文件的路径和名称</param>
        public static void SaveRequestFile( string path ) {
            // Only Files[0] is saved. With no upload nothing happens, and extra files are ignored.
            if( HttpContext.Current.Request.Files.Count > 0 ) {
                HttpContext.Current.Request.Files[0].SaveAs( path );
            }
        }
        /// <summary>
        /// 获取 ViewState 变量
        /// </summary>
        /// <param name="name">变量名</param>
        /// <param name="vs">StateBag ViewState的实例</param>
        /// <returns>变量</returns>
        public static string Get( string name, StateBag vs ) {
            try {
                // A missing key makes vs[name] null and ToString throws. The catch logs the
                // exception and returns "".
                return vs[name].ToString().Trim();
            }
            catch( Exception e ) {
                Todo.DebugOut( "Get ViewState string '" + name + "' Error: " + e.Message );
                return "";
            }
        }
        /// <summary>
        /// 获取 ViewState 变量 bool
        /// </summary>
        /// <param name="name">变量名</param>
        /// <param name="vs">StateBag ViewState的实例</param>
        /// <returns>变量</returns>
        public static bool GetBool( string name, StateBag vs ) {
            try {
                // Only a trimmed, case-insensitive "true" yields true. Any other text, or a
                // missing key, yields false.
                string val = vs[name].ToString().Trim().ToLower();
                if( val == "true" ) return true;
                return false;
            }
            catch( Exception e ) {
                Todo.DebugOut( "Get ViewState bool '" + name + "' Error: " + e.Message );
                return false;
            }
        }
        /// <summary>
        /// 获取 ViewState 变量 bool
        /// </summary>
        /// <param name="name">变量名</param>
        /// <param name="vs">StateBag ViewState的实例</param>
        /// <param name="defaultValue">默认值</param>
        /// <returns>变量</returns>
        public static bool GetBool( string name, StateBag vs, bool defaultValue ) {
            try {
                string val = vs[name].ToString().Trim().ToLower();
                // defaultValue decides which word can override it. With true, only "false" returns
                // false, so "no" or "0" still return true. With false, only "true" returns true.
                if( defaultValue ) {
                    if( val == "false" ) return false;
                    return true;
                }
                if( val == "true" ) return true;
                return false;
            }
            catch( Exception e ) {
                Todo.DebugOut( "Get ViewState bool '" + name + "' Error: " + e.Message );
                // A missing key or null value ends here, returning the caller's default.
                return defaultValue;
            }
        }

        /// <summary>
        /// 获取 ViewState 变量 int
        /// </summary>
        /// <param name="name">变量名</param>
        /// <param name="vs">StateBag ViewState的实例</param>
        /// <returns>变量</returns>
        public static int GetInt( string name, StateBag vs ) {
            // Uses 0 as the fallback.
            return GetInt( name, vs, 0 );
        }
        /// <summary>
        /// 获取 ViewState 变量 int
        /// </summary>
        /// <param name="name">变量名</param>
        /// <param name="vs">StateBag ViewState的实例</param>
        /// <param name="defaultValue">默认值</param>
        /// <returns>变量</returns>
        public static int GetInt( string name, StateBag vs, int defaultValue ) {
            try {
                string val = vs[name].ToString();
                // Convert.ToInt32 throws for non-numeric or out-of-range text. Like a missing key,
                // that ends in the catch, which returns defaultValue. For example, "abc" gives
                // defaultValue, while " 12 " gives 12.
                return Convert.ToInt32( val );
            }
            catch( Exception e ) {
                Todo.DebugOut( "Get ViewState int '" + name + "' Error: " + e.Message );
                return defaultValue;
            }
        }
        /// <summary>
        /// 获取 Session 变量
        /// </summary>
        /// <param name="name">变量名</param>
        /// <param name="s">Session 的实例</param>
        /// <returns>变量</returns>
        public static string Get( string name, HttpSessionState s ) {
            // Pre-set to "", so the result stays "" when the key is missing and ToString throws.
            string val = "";
            try {
                val = s[name].ToString().Trim();
            }
            catch( Exception e ) {
                Todo.DebugOut( "Get Session '" + name + "' Error: " + e.Message );
            }
            return val;
        }
    }
}
