/*
 * Returns the HttpServerUtility of the current request's HttpContext.
 */
using System.Web;

namespace Allavia.Quick
{
    public static class NowServer
    {
        public static HttpServerUtility _ { get { return HttpContext.Current.Server; } }
    }
}
