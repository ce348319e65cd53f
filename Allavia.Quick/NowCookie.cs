/*
 * Reads and writes cookies for the current HttpContext. The Set overloads start from the cookie of
 * the same name in the incoming request, or a new one if the request has none. They change its
 * value, one subkey or its expiry, then append it to the response. The Get overloads read only the
 * incoming request and return an empty string when the cookie or subkey is missing.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Allavia.Quick {
    /// <summary>
    /// Cookie 操作函数
    /// </summary>
    public static class NowCookie {
        /// <summary>
        /// 添加一个Cookie的键值
        /// </summary>
        /// <param name="strName">键名</param>
        /// <param name="strValue">建值</param>
        public static void Set( string strName, string strValue ) {
            // Replacing Value overwrites the whole cookie value, including any subkeys the
            // incoming cookie carried.
            HttpCookie userCookie = HttpContext.Current.Request.Cookies[strName];
            if( userCookie == null ) {
                userCookie = new HttpCookie( strName );
            }
            userCookie.Value = strValue;
            // No Expires is set here, so the browser keeps this as a session cookie unless the
            // incoming one is replaced by the expiring overload.
            HttpContext.Current.Response.AppendCookie( userCookie );
        }
        /// <summary>
        /// 添加一个Cookie的键值
        /// </summary>
        /// <param name="strName">键名</param>
        /// <param name="key">值名</param>
        /// <param name="strValue">建值</param>
        public static void Set( string strName, string key, string strValue ) {
            // Reusing the incoming cookie keeps its other subkeys. For example, a cookie holding
            // b=2 updated with key "a" and value "1" is sent back holding both a and b.
            HttpCookie userCookie = HttpContext.Current.Request.Cookies[strName];
            if( userCookie == null ) {
                userCookie = new HttpCookie( strName );
            }
            userCookie[key] = strValue;
            HttpContext.Current.Response.AppendCookie( userCookie );
        }
        /// <summary>
        /// 添加一个Cookie的键值
        /// </summary>
        /// <param name="strName">键名</param>
        /// <param name="strValue">键值</param>
        /// <param name="expires">生存日:以分钟计时</param>
        public static void Set( string strName, string strValue, int expires ) {
            HttpCookie userCookie = HttpContext.Current.Request.Cookies[strName];
            if( userCookie == null ) {
                userCookie = new HttpCookie( strName );
            }
            userCookie.Value = strValue;
            // Uses server local time plus the given minutes. For example, 30 expires half an hour
            // from now, and a negative count gives a past date, which browsers treat as removal.
            userCookie.Expires = DateTime.Now.AddMinutes( expires );

            HttpContext.Current.Response.AppendCookie( userCookie );
        }

        /// <summary>
        /// 获得指定Cookie的键值
        /// </summary>
        /// <param name="strName">键名</param>
        /// <returns></returns>
        public static string Get( string strName ) {

            // Only the request collection is consulted, and a missing cookie yields "" rather than
            // null.
            if( HttpContext.Current.Request.Cookies != null
                && HttpContext.Current.Request.Cookies[strName] != null ) {
                return HttpContext.Current.Request.Cookies[strName].Value.ToString();

            }
            else
                return "";
        }
        /// <summary>
        /// 获得指定Cookie的键值
        /// </summary>
        /// <param name="strName">键名</param>
        /// <param name="key">值名</param>
        /// <returns></returns>

        public static string Get( string strName, string key ) {
            // Each level is checked in turn, so a missing cookie or a missing subkey returns ""
            // instead of throwing.
            if( HttpContext.Current.Request.Cookies != null
                && HttpContext.Current.Request.Cookies[strName] != null
                && HttpContext.Current.Request.Cookies[strName][key] != null ) {
                return HttpContext.Current.Request.Cookies[strName][key].ToString();

            }
            else
                return "";
        }
    }
}
