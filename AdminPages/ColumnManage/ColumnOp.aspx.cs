/*
 * Carries out one column or column-set change per request and answers with a plain text line:
 * "ok;" on success, or "error; " plus a message. optype and sitename must be non-empty and the
 * site must resolve; otherwise an exception is thrown and caught below. Each case calls one method
 * of the site's column manager and turns a null or false result into an exception, so every
 * failure reaches the same catch path. Response.End in finally ends the response after either
 * reply.
 */
using Allavia.Quick;
using System;

/// <summary>
/// 栏目操纵界面
/// </summary>
public partial class ColumnOperate : System.Web.UI.Page
{
    //操作类型
    private string opType;
    //操作站点名称
    private string siteName;
    //操作栏目类路径
    private string colPath;
    //操作栏目类名
    private string newName;
    //操作栏目标题
    private string newTitle;

    //操作栏目名
    private string colName;

    //操作页面路径
    private string pagePath;
    //操作控件Id
    private string ctrlId;

    //栏目操作对象
    private Allavia.WebIntelli.Core.ColumnManage columns;

    protected void Page_Load(object sender, EventArgs e)
    {
        opType = NowRequest.Get("optype",true);
        siteName = NowRequest.Get("sitename");
        try
        {
            if (string.IsNullOrEmpty(opType) || string.IsNullOrEmpty(siteName))
            {
                throw new Exception("栏目操作出错，参数错误!");
            }
            //获得站点对象
            Allavia.WebIntelli.Core.WebSite site = Allavia.WebIntelli.Core.SiteManage.Sites[siteName];
            if (site == null)
            {
                throw new Exception("栏目操作出错，没有找到站点!");
            }
            columns = site.Columns;
            //公共栏目操作参数
            colName = NowRequest.Get("colname");
            colPath = NowRequest.Get("path");
            newName = NowRequest.Get("newname");
            newTitle = NowRequest.Get("newtitle");
            //具体栏目操作
            bool b = false;
            // An optype matching no case throws nothing, so it still falls through to the "ok;"
            // reply.
            switch (opType)
            {
                case "addcolumn":
                    Allavia.WebIntelli.Core.Column newCol = columns.CreateColumn(colPath, newName, newTitle);
                    if (newCol == null)
                    {
                        throw new Exception("添加栏目失败，内部错误!");
                    }
                    break;
                case "addcolset":
                    b = columns.CreateColumnSet(colPath, newName, newTitle);
                    if (!b)
                    {
                        throw new Exception("添加栏目集失败，内部错误!");
                    }
                    break;
                case "rencolumn":
                    b = columns.RenameColumn(colName, newTitle);
                    if (!b)
                    {
                        throw new Exception("重命名栏目失败，内部错误!");
                    }
                    break;
                case "rencolset":
                    b = columns.RenameColumnSet(colPath, newTitle);
                    if (!b)
                    {
                        throw new Exception("重命名栏目集失败，内部错误!");
                    }
                    break;
                case "delcolumn":
                    b = columns.DeleteColumn(colName);
                    if (!b)
                    {
                        throw new Exception("删除栏目失败，内部错误!");
                    }
                    break;
                case "delcolset":
                    b = columns.DeleteColumnSet(colPath);
                    if (!b)
                    {
                        throw new Exception("删除栏目集失败，内部错误!");
                    }
                    break;
                case "bindaddcolumn":
                    pagePath = NowRequest.Get("pagepath");
                    ctrlId = NowRequest.Get("ctrlid");
                    Allavia.WebIntelli.Core.CtrlBindColumn bc = new Allavia.WebIntelli.Core.CtrlBindColumn(site, pagePath, ctrlId);
                    Todo.DebugOut("bindaddcolumn.NewColumn:colPath=" + colPath + " newName=" + newName + ", newTitle= " + newTitle + " pagePath=" + pagePath + " ctrlId=" + ctrlId);
                    bc.NewColumn(colPath, newName, newTitle);
                    Todo.DebugOut("bindaddcolumn.NewColumn end");
                    break;
            }
            Response.Write("ok;");
        }
        catch (InnerAppExp innerEx)
        {
            Response.Write("error; " + innerEx.Output);
        }
        catch (Exception ex)
        {
            Response.Write("error; " + ex.Message);
        }
        finally
        {
            Response.End();
        }
    }
}
