/*
 * Answers a single in-page editing request with a plain-text reply and no page markup. Page_Load
 * reads every query parameter up front, resolves the named site and the page at the given path,
 * then dispatches on optype. Each case calls one WebPage method to add, move, remove or float a
 * control, dock it back, or set a case height. Replies are "ok;" followed by an id, or "error;"
 * followed by a message. Response.End closes the response so nothing else is written. A missing
 * site or page ends the request early with an error reply.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Allavia.WebIntelli.Core;
using Allavia.Quick;
using Allavia.WebIntelli;

public partial class PageEditOp : System.Web.UI.Page
{
    string opType;
    string siteName;
    string pagePath;
    string partName;
    string panelId;
    string ctrlId;
    string caseHeight;
    WebPage page;//当前页
    FileManage files;//当前文件管理

    protected void Page_Load(object sender, EventArgs e)
    {
        // idx is the target position used by addctrl and movectrl. It, ctrlId, panelId and
        // partName are read for every operation, though each case uses only some of them.
        int idx = NowRequest.GetInt("idx");
        opType = NowRequest.Get("optype", true);
        siteName = NowRequest.Get("sitename");
        pagePath = NowRequest.Get("pagepath");
        partName = NowRequest.Get("partname");
        panelId = NowRequest.Get("panelid");
        ctrlId = NowRequest.Get("ctrlid");
        caseHeight = NowRequest.Get("caseheight");
        try
        {
            WebSite site = SiteManage.Sites[siteName];
            if (site == null)
            {
                throw new Exception("参数错误，未找到指定的站点!");
            }
            files = site.Files;
            // The incoming path is turned into a virtual path before it is used as the key into
            // the site's files; that same virtual path is later passed to RemoveCtrl.
            pagePath = files.GetVirtualPath(pagePath);
            page = files[pagePath];
            if (page == null)
            {
                throw new Exception("参数错误，未找到指定的页面!");
            }
        }
        catch (Exception e_do)
        {
            // Both lookup failures are thrown as exceptions so they share this single error reply.
            Response.Write("error; " + e_do.Message);
            Response.End();
            return;
        }
        // An optype matching no case writes nothing, so the caller gets an empty response.
        switch (opType)
        {
            case "addctrl":
                try
                {
                    // AppendCtrl returns the new control's id, and an empty id counts as failure.
                    // On success the id follows "ok;" so the client can address the new control.
                    ctrlId = page.AppendCtrl(partName, panelId, idx);
                    if (ctrlId == "")
                    {
                        Response.Write("error; 添加部件出现错误，ctrlId 没有生成!");
                        break;
                    }
                    Response.Write("ok;" + ctrlId); break;
                }
                catch (Exception e_op)
                {
                    Response.Write("error; 未知异常: " + e_op.Message); break;
                }
            // Each case wraps its work in its own try block, which also scopes its locals, so
            // names such as isok and posx can repeat across cases.
            case "movectrl":
                try
                {
                    bool isok = page.MoveCtrl(ctrlId, panelId, idx);
                    if (isok)
                    {
                        Response.Write("ok;" + ctrlId);
                    }
                    else
                    {
                        Response.Write("error;移动部件操作失败");
                    }
                    break;
                }
                catch (Exception e_op)
                {
                    Response.Write("error; 未知异常: " + e_op.Message); break;
                }
            case "remctrl":
                try
                {
                    bool rem_isok = page.RemoveCtrl(ctrlId, pagePath);
                    if (rem_isok)
                    {
                        Response.Write("ok;" + ctrlId);
                    }
                    else
                    {
                        Response.Write("error; 删除部件失败");
                    }
                    break;
                }
                catch (Exception e_op)
                {
                    Response.Write("error; 删除部件出现未知异常: " + e_op.Message);
                    break;
                }
            case "floatctrl":
                try
                {
                    // posx and posy are read as integers, while width and height stay strings and
                    // go to StartFloatCtrl unchanged.
                    int posx = NowRequest.GetInt("posx");
                    int posy = NowRequest.GetInt("posy");
                    string width = NowRequest.Get("width");
                    string height = NowRequest.Get("height");

                    bool isok = page.StartFloatCtrl(ctrlId, posx, posy, width, height);
                    if (isok)
                    {
                        Response.Write("ok;" + ctrlId);
                    }
                    else
                    {
                        Response.Write("error; 浮动部件失败");
                    }
                    break;
                }
                catch (Exception e_op)
                {
                    Response.Write("error; 浮动部件出现未知异常: " + e_op.Message);
                    break;
                }
            // Ends floating for the control and returns it to the layout.
            case "endfloat":
                try
                {
                    bool isok = page.EndFloatCtrl(ctrlId);
                    if (isok)
                    {
                        Response.Write("ok;" + ctrlId);
                    }
                    else
                    {
                        Response.Write("error; 部件放入布局失败");
                    }
                    break;
                }
                catch (Exception e_op)
                {
                    Response.Write("error; 部件放入布局出现未知异常: " + e_op.Message);
                    break;
                }
            case "movefloat":
                try
                {
                    int posx = NowRequest.GetInt("posx");
                    int posy = NowRequest.GetInt("posy");
                    bool isok = page.MoveFloatCtrl(ctrlId, posx, posy);
                    if (isok)
                    {
                        Response.Write("ok;" + ctrlId);
                    }
                    else
                    {
                        Response.Write("error; 浮动部件失败");
                    }
                    break;
                }
                catch (Exception e_op)
                {
                    Response.Write("error; 浮动部件出现未知异常: " + e_op.Message);
                    break;
                }
            // Unlike the other cases, this one takes its target id from the partCase parameter,
            // not ctrlid, and replies with that id.
            case "caseheight":
                try
                {
                    string height = NowRequest.Get("height");
                    string id = NowRequest.Get("partCase");
                    bool isok = page.SetCaseHeight(id, height);
                    if (isok)
                    {
                        Response.Write("ok;" + id);
                    }
                    else
                    {
                        Response.Write("error; 设置父部件高度失败");
                    }
                    break;
                }
                catch (Exception e_op)
                {
                    Response.Write("error; 浮动部件出现未知异常: " + e_op.Message);
                    break;
                }
        } // end switch
        // Ends the response after every switch outcome, so only the text written above reaches the
        // client.
        Response.End();
    }
}
