/*
 * Renders the site's column tree as HTML text into the TreeView control. It passes attribute
 * strings that attach context menus to root, column and column-set nodes, plus a double-click
 * handler to column nodes. Any exception while resolving the site or building the tree is shown as
 * text in the same control.
 */
using Allavia.Quick;
using System;

// 栏目树展现页
public partial class ColumnManage_ColumnTree : System.Web.UI.Page
{
    //全局变量
    private static readonly string rootEvents = "oncontextmenu='return ShowMenu(ColRootMenu);'";
    private static readonly string colEvents = "oncontextmenu='return ShowMenu(ColumnMenu);' ondblclick='dbClick();'";
    private static readonly string colSetEvents = "oncontextmenu='return ShowMenu(ColSetMenu);'";

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            //获得站点对象
            string siteName = NowRequest.Get("sitename");
            Allavia.WebIntelli.Core.WebSite site = Allavia.WebIntelli.Core.SiteManage.Sites[siteName];

            //输出栏目树
            Allavia.WebIntelli.Core.ColumnTreeView colTreeView = new Allavia.WebIntelli.Core.ColumnTreeView(site);
            TreeView.Text = colTreeView.OutputTree(rootEvents, colEvents, colSetEvents);
        }
        catch (Exception ex)
        {
            TreeView.Text = "未知异常：" + ex.Message; 
        }
    }
}
