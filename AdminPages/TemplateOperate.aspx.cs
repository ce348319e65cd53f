/*
 * Answers a template-listing request by reading "optype" and choosing a border, style or
 * master-template listing, with "color" used as a filter by the border and style lists. The reply
 * is plain text: "ok;" followed by the listing, or "error;" followed by the error details.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Allavia.Quick;

using Allavia.WebIntelli.Core;
public partial class TemplateOperate : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string optype = NowRequest.Get("optype", true);
        string color = NowRequest.Get("color");
        // Starts with the success prefix, and the listing is appended after it only if the switch
        // completes.
        string jsonData = "ok;";
        string outs = "";
        try
        {
            switch (optype)
            {
                case "listsitetemp"://获取母版模板列表
                    outs = TemplateManage.ListSiteTemplateJson();
                    break;
                case "listbordertemp"://获得边框列表
                    string category = NowRequest.Get("category");
                    outs = TemplateManage.ListBorderTemplateJson(category, color);
                    break;
                  case "liststyletemp"://获得部件样式列表
                    string partname = NowRequest.Get("partname");
                    outs = PrfTbdfAccess.ListStyleTemplateJson(partname, color);
                    break;
                default:
                    // An unknown or missing optype is raised as an application error, so the reply
                    // becomes "error;" plus that exception's output.
                    throw new InnerAppExp("", "请求操作类型错误：" + optype, -1);
            }
            jsonData += outs;
        }
        catch (InnerAppExp appexp)
        {
            jsonData = "error;" + appexp.Output;
        }
        catch (Exception exp)
        {
            // Any other failure replies with a fixed -1 code and the exception message.
            jsonData = "error;-1;未知异常:" + exp.Message;
        }
        finally
        {
            // Writing in finally sends the built reply whether the listing succeeded or an
            // exception was caught.
            Response.Write(jsonData);
        }
    }
}
