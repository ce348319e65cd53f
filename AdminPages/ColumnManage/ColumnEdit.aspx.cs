/*
 * Shows the fields of one column of a site in a paged grid. Page_Load reports the reason in lbInfo
 * when sitename or colname is empty, the site is not found, or the column path comes back empty.
 * It keeps the site's column manager in a field that Bind and the paging handler both read, so it
 * must succeed before either can bind.
 */
using Allavia.Quick;
using System;
using System.Data;

// 栏目编辑
public partial class ColumnManage_ColumnEdit : System.Web.UI.Page
{
    //栏目请求参数
    private string siteName;
    private string colName;

    //栏目操作对象
    private Allavia.WebIntelli.Core.ColumnManage columns;

    protected void Page_Load(object sender, EventArgs e)
    {
        //读取栏目请求参数
        siteName = NowRequest.Get("sitename");
        colName = NowRequest.Get("colname");
        if (string.IsNullOrEmpty(siteName) || string.IsNullOrEmpty(colName))
        {
            lbInfo.Text = "栏目打开失败，参数错误!";
            return;
        }

        //获得栏目对象，并读取栏目字段集合
        Allavia.WebIntelli.Core.WebSite site = Allavia.WebIntelli.Core.SiteManage.Sites[siteName];
        if (site == null)
        {
            lbInfo.Text = "栏目打开失败，未找到站点!";
            return;
        }
        // Kept in a field because Bind reads it, both on first load and from the paging handler on
        // postback.
        columns = site.Columns;
        string colPath = columns.GetColumnPath(colName);
        if (colPath == "")
        {
            lbInfo.Text = "栏目打开失败，未找到指定栏目!";
            return;
        }
        // 分页回发时也需要栏目对象，表格由分页事件绑定
        if (!IsPostBack)
            Bind();

        //显示栏目路径
        lbColumnPath.Text = "[" + colPath + "]";
        // Reached only after all three checks above pass, so the add-field button is enabled only
        // for a column that was found.
        btnAddField.Disabled = false;
    }

    public void Bind()
    {
        DataTable colDataDef = columns.GetColumnFields(colName);
        ColumnFields.DataSource = colDataDef;
        ColumnFields.DataBind();
    }

    /// <summary>
    /// 表格分页事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void ColumnFields_PageIndexChanging(object sender, System.Web.UI.WebControls.GridViewPageEventArgs e)
    {
        // The new page index must be set before Bind re-reads the field table, or the grid would
        // show the old page.
        ColumnFields.PageIndex = e.NewPageIndex;
        Bind();
    }
}
