/*
 * Acts as one admin endpoint for site management. Page_Load reads an operation type and a site
 * name from the request, dispatches to the matching SiteManage call, and writes a plain-text
 * reply: "ok;" followed by JSON, or "error;" followed by a message. Most operations that change a
 * site then re-read it through GetJsonFullMsg, so the reply carries the site's updated full
 * details. Failures inside the try, including an unknown operation type, become error replies, and
 * the finally block writes the reply once.
 */
using System;

public partial class SiteManage_SiteOp : System.Web.UI.Page {
    protected void Page_Load(object sender, EventArgs e) {
        string opType = Allavia.Quick.NowRequest.Get("optype", true);
        string siteName = Allavia.Quick.NowRequest.Get("sitename");
        string resultJson = "";
        string strFullMsg = "";
        try {
            strFullMsg = "ok;";//输出的第一个值为ok
            Allavia.Quick.Todo.DebugOut("网站加载类型:" + opType);
            // Each case leaves its JSON in resultJson and breaks; only the default case throws
            // directly.
            switch (opType) {
                case "list":
                    Allavia.Quick.Todo.DebugOut("加载网站列表:开始");
                    Allavia.Quick.Todo.DebugOut("SiteManage.LoadList:Start");
                    // The request's host and port are passed along with the call.
                    string[] sites = Allavia.WebIntelli.Core.SiteManage.LoadList(Request.Url.Authority);
                    Allavia.Quick.Todo.DebugOut("SiteManage.LoadList:End");
                    System.Text.StringBuilder sb = new System.Text.StringBuilder(resultJson);
                    // With no sites the reply is "ok;[]", and the break skips the joining below.
                    if (sites == null || sites.Length < 1) {
                        resultJson = "[]";
                        break;
                    }
                    foreach (string item in sites) {
                        // Each entry's half message is followed by a comma, so two sites give
                        // "X,Y," before trimming.
                        sb.Append(Allavia.WebIntelli.Core.SiteManage.Sites[item].GetJsonHalfMsg() + ",");
                    }
                    // Drops the trailing comma, so "X,Y," becomes "X,Y" and then "[X,Y]". The
                    // length is at least one here, because the empty case has already left the
                    // switch.
                    sb.Remove(sb.Length - 1, 1);
                    resultJson = sb.ToString();
                    resultJson = "[" + resultJson + "]";
                    Allavia.Quick.Todo.DebugOut("加载网站列表:结束");

                    break;
                case "detail":
                    Allavia.Quick.Todo.DebugOut("获取站点具体信息.GetJsonFullMsg:Start");
                    resultJson = GetJsonFullMsg(siteName);
                    Allavia.Quick.Todo.DebugOut("获取站点具体信息.GetJsonFullMsg:End");
                    break;
                case "pause":
                    Allavia.Quick.Todo.DebugOut("暂停站点.Pause:Start");
                    Allavia.WebIntelli.Core.SiteManage.PauseSite(siteName);
                    Allavia.Quick.Todo.DebugOut("暂停站点.Pause:End");
                    resultJson = GetJsonFullMsg(siteName);
                    break;
                case "run":
                    Allavia.Quick.Todo.DebugOut("运行站点.Run:Start");
                    Allavia.WebIntelli.Core.SiteManage.RunSite(siteName);
                    Allavia.Quick.Todo.DebugOut("运行站点.Run:End");
                    resultJson = GetJsonFullMsg(siteName);
                    break;
                case "publish":
                    Allavia.Quick.Todo.DebugOut("[SiteOp.aspx] 网站发布:Start");
                    Allavia.WebIntelli.Core.SiteManage.PublishSite(siteName);
                    resultJson = GetJsonFullMsg(siteName);
                    Allavia.Quick.Todo.DebugOut("[SiteOp.aspx] 网站发布:End");
                    break;
                case "backup":
                    Allavia.Quick.Todo.DebugOut("网站备份:backup");
                    Allavia.WebIntelli.Core.SiteManage.BackupSite(siteName);
                    resultJson = GetJsonFullMsg(siteName);
                    break;
                case "restore":
                    Allavia.Quick.Todo.DebugOut("网站还原备份:backup");
                    Allavia.WebIntelli.Core.SiteManage.RestoreSite(siteName, Request.Url.Authority);
                    resultJson = GetJsonFullMsg(siteName);
                    break;
                case "clone":
                    string newName = Allavia.Quick.NowRequest.Get("newname");
                    string newTitle = Allavia.Quick.NowRequest.Get("newtitle");
                    Allavia.Quick.Todo.DebugOut(@"网站Clone: newName=" + newName + "newTitle=" + newTitle);
                    // An empty new name becomes an error reply through the InnerAppExp catch, and
                    // CloneSite is not called.
                    if (newName == "")
                        throw new Allavia.Quick.InnerAppExp("", "请求参数错误：新站点名称为空", -1);
                    Allavia.WebIntelli.Core.WebSite cloneSite = Allavia.WebIntelli.Core.SiteManage.CloneSite(siteName, newName, newTitle, Request.Url.Authority);
                    // The reply is built from the returned site's own Name, not from the requested
                    // new name.
                    resultJson = GetJsonFullMsg(cloneSite.Name);
                    break;
                case "create":
                    string createName = Allavia.Quick.NowRequest.Get("newname");
                    string createTitle = Allavia.Quick.NowRequest.Get("newtitle");
                    string tempName = Allavia.Quick.NowRequest.Get("tempname");
                    if (createName == "")
                        throw new Allavia.Quick.InnerAppExp("", "请求参数错误：新站点名称为空", -1);
                    Allavia.WebIntelli.Core.WebSite newSite;
                    // A template name takes precedence. If there is none, a non-empty first
                    // uploaded file is used. Otherwise a base site is created.
                    if (tempName != "") {
                        newSite = Allavia.WebIntelli.Core.SiteManage.CreateSiteByTemplate(createName, createTitle, tempName, Request.Url.Authority);
                    } else if (Request.Files.Count > 0 && Request.Files[0].ContentLength > 0) {
                        // GetFileName keeps only the file name from the client-supplied path, so
                        // the file is saved directly under the temporary folder.
                        string uploadPath = Allavia.WebIntelli.Common.Common.CreateTmporary() + System.IO.Path.GetFileName(Request.Files[0].FileName);
                        Request.Files[0].SaveAs(uploadPath);
                        newSite = Allavia.WebIntelli.Core.SiteManage.CreateSiteByUpload(createName, createTitle, uploadPath, Request.Url.Authority);
                    } else {
                        newSite = Allavia.WebIntelli.Core.SiteManage.CreateBaseSite(createName, createTitle, Request.Url.Authority);
                    }
                    resultJson = GetJsonFullMsg(newSite.Name);
                    break;
                case "delete":
                    Allavia.Quick.Todo.DebugOut(@"网站delete:" + opType);
                    Allavia.WebIntelli.Core.SiteManage.DeleteSite(siteName);
                    Allavia.Quick.Todo.DebugOut(@"网站delete:" + opType);
                    // The site has just been deleted, so the reply is a bare "ok;" with no
                    // details.
                    resultJson = "";
                    break;
                case "rensite":
                    string title = Allavia.Quick.NowRequest.Get("newtitle");
                    Allavia.Quick.Todo.DebugOut("网站rensite: title=" + title);
                    Allavia.WebIntelli.Core.SiteManage.RenameSite(siteName, title);
                    resultJson = GetJsonFullMsg(siteName);
                    break;
                default:
                    throw new Allavia.Quick.InnerAppExp("", "请求操作类型错误：" + opType, -1);
            }
            // Reached only when the switch completes, replacing the initial "ok;" with the final
            // reply.
            strFullMsg = "ok;" + resultJson;
        } catch (Allavia.Quick.InnerAppExp inner) {
            // Application errors supply their own formatted Output after the "error;" prefix.
            strFullMsg = "error;" + inner.Output;
        } catch (Exception exc) {
            // Any other exception is reported with code -1 and its message, using the same
            // semicolon-separated shape.
            strFullMsg = "error;-1;未知异常:" + exc.Message;
        } finally {
            // Runs on both success and error paths, so each request gets exactly one written
            // reply.
            Response.Write(strFullMsg);
        }//end try
    }
    /// <summary>
    /// Returns the named site's full JSON wrapped in brackets, or an empty string for an empty
    /// name. An empty name therefore yields a bare "ok;" reply rather than a lookup.
    /// </summary>
    string GetJsonFullMsg(string siteName) {
        if (siteName == "") {
            return "";
        } 
        string resultValue = Allavia.WebIntelli.Core.SiteManage.Sites[siteName].GetJsonFullMsg();
        return "[" + resultValue + "]";
    }
}
