/*
 * Lists the records of one column of a site in a paged grid and deletes the rows the user ticks.
 * Page_Load finds the site and column from the query string. A column flagged isSingleLine is sent
 * straight to ContentEdit.aspx as record 1. Any other column gets a fresh ContentEdit built from
 * its XML on every request. The grid is bound from ReadAllRecords on first load and again after
 * each add, edit, delete or page change; in between, its rows come back from view state.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Allavia.WebIntelli;
using Allavia.WebIntelli.Core;
using Allavia.Quick;
using ContentEdit = CommonCore.ContentEdit;


public partial class PartConfig_ContentList : System.Web.UI.Page
{
    #region 页面变量
    private String siteName;
    private String colName;
    #endregion

    #region 内部变量和方法
    private ContentEdit _contEdit;
    /// <summary>
    /// Set only when Page_Load got through every check, so the handlers that test it do nothing
    /// when the site or column was missing.
    /// </summary>
    private Boolean isReady = false;
    #endregion


    #region 页面事件处理
    protected void Page_Load(object sender, EventArgs e)
    {
        siteName = NowRequest.Get("sitename");
        colName = NowRequest.Get("colname");
        if (siteName == "" || colName == "")
        {
            lbInfo.Text = "栏目打开失败，参数错误!";
            return;
        }

        WebSite ws = SiteManage.Sites[siteName];
        if (ws == null || ws.Columns == null)
        {
            lbInfo.Text = "栏目打开失败，未找到站点!";
            return;
        }
        ColumnManage columns = ws.Columns;


        bool isSingleLine = Todo.ToBool( columns.GetColumnParame(colName, "isSingleLine"));
        if(isSingleLine)
        {
            //单行栏目，跳转到ContentEdit.aspx
            Response.Redirect("ContentEdit.aspx?optype=editcontent&colname=" + colName + "&sitename=" + siteName + "&recid=1");
            return;
        }


        
        //多行栏目
        String colPath = columns.GetColumnPath(colName);
        if (colPath == "")
        {
            lbInfo.Text = "栏目打开失败，未找到指定栏目!";
            return;
        }

        lbColumnPath.Text = "[" + colPath + "]";
        this.btnAdd.Enabled = true;

        String dataXml = columns.GetColumnXmlCopy(colName);
        _contEdit = new ContentEdit(colName, ws.DbConnStr, "", dataXml);



        // Postbacks skip this, so the rows and checkboxes the user saw are the ones the event
        // handlers read.
        if (!IsPostBack)
        {
            _DataBind();
        }

        isReady = true;
    }
    #endregion

    #region 按钮事件
    protected void btnAdd_Click(object sender, EventArgs e)
    {
        // Add and row edit only reload the list here; these handlers change no record.
        _DataBind();
    }

    protected void btnRowEdit_Click(object sender, EventArgs e)
    {
        _DataBind();
    }

    //删除所选内容
    protected void btnDelete_Click(object sender, EventArgs e)
    {
        if (!isReady)
            return;

        ArrayList al = _GetSelectedArray();
        _contEdit.Delete(al);

        _DataBind();
    }

    /// <summary>
    /// Collects record ids from the ticked rows of the current grid page only, taking each id from
    /// the row's hfRecId hidden field. Convert.ToInt32 throws on a value that is not a whole
    /// number. The list is empty when nothing is ticked.
    /// </summary>
    private ArrayList _GetSelectedArray()
    {

        int id = -1;
        ArrayList al = new ArrayList();
        CheckBox checkbox;
        foreach (GridViewRow row in gvContentList.Rows)
        {
            checkbox = (CheckBox)row.FindControl("ItemCheck");

            if (checkbox.Checked)
            {
                id = Convert.ToInt32(((HtmlInputHidden)(row.FindControl("hfRecId"))).Value);
                al.Add(id);
            }
        }


        return al;
    }
    #endregion

    #region 数据管理
    private void _DataBind()
    {
        // When ReadAllRecords returns null, the grid is left as it was.
        DataTable dt = _contEdit.ReadAllRecords(false);
        if (dt == null)
        {
            return;
        }
        
        
        gvContentList.DataSource = dt;
        gvContentList.DataBind();
    }
    #endregion

    protected void allCheck_CheckedChanged(object sender, EventArgs e)
    {
        if (!isReady)
            return;

        // The header checkbox that raised the event gives every row on the current page its own
        // checked state.
        CheckBox chkAll = (CheckBox)sender;
        
        CheckBox checkbox;
        foreach(GridViewRow row in gvContentList.Rows)
        {
            checkbox = (CheckBox)row.FindControl("ItemCheck");
            checkbox.Checked = chkAll.Checked;
        }
    }


    protected void gvContentList_RowCreated(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.DataRow || e.Row.RowType == DataControlRowType.Header)
        {
            // Hides the third column in header and data rows alike, so the header and cells stay
            // aligned.
            e.Row.Cells[2].Visible = false;
        }
    }


    protected void gvContentList_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
        if (!isReady)
            return;

        // The new index is set before rebinding, so the data is drawn for the requested page.
        gvContentList.PageIndex = e.NewPageIndex;
        _DataBind();
    }
}
