/*
 * Lists the records of one column in a paged grid with a checkbox per row, and hides, shows or
 * deletes the checked records. Page_Load checks the request values and the site, sends single-line
 * columns straight to the edit page for record 1, then checks the column path. It builds a
 * ContentEdit for the column on every request. isReady is set only once that object exists, and
 * the handlers that need it return early without it. After each change the grid is re-read.
 */
using Allavia.Quick;
using Allavia.WebIntelli.Core;
using System;
using System.Collections;
using System.Data;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ContentEdit = CommonCore.ContentEdit;

// 栏目内容列表
public partial class ColumnManage_ContentList : System.Web.UI.Page
{
    //栏目请求参数
    private string siteName;
    private string colName;

    //站点栏目,内容编辑对象
    private ContentEdit _contEdit;

    private bool isReady = false;
    protected void Page_Load(object sender, EventArgs e)
    {
        //请求参数检测
        siteName = NowRequest.Get("sitename");
        colName = NowRequest.Get("colname");
        if (siteName == "" || colName == "")
        {
            lbInfo.Text = "栏目打开失败，参数错误!";
            return;
        }

        //获得栏目对象，并读取栏目路径
        WebSite site = SiteManage.Sites[siteName];
        if (site == null || site.Columns == null)
        {
            lbInfo.Text = "栏目打开失败，未找到站点!";
            return;
        }
        ColumnManage columns = site.Columns;

        //单行单栏拦截
        bool isSingleLine = Todo.ToBool(columns.GetColumnParame(colName, "isSingleLine"));
        if (isSingleLine)
        {
            // Single-line columns skip the list entirely; the edit page is opened for record 1
            // with optype editcontent.
            Response.Redirect("ContentEdit.aspx?optype=editcontent&colname=" + colName + "&sitename=" + siteName + "&recid=1");
            return;
        }

        //显示栏目路径
        string colPath = columns.GetColumnPath(colName);
        if (colPath == "")
        {
            lbInfo.Text = "栏目打开失败，未找到指定栏目!";
            return;
        }
        lbColumnPath.Text = "[" + colPath + "]";
        btnAdd.Enabled = true;

        //读取表结构
        string colXmlStr = columns.GetColumnXmlCopy(colName);
        // Built on every request, not only the first, because the hide, show, delete and paging
        // handlers use it on postback.
        _contEdit = new ContentEdit(colName, site.DbConnStr, "", colXmlStr);

        //首次加载时绑定数据
        if (!IsPostBack)
        {
            _DataBind();
        }
        isReady = true;
    }

    protected void btnAdd_Click(object sender, EventArgs e)
    {
        string url = "ContentEdit.aspx?optype=addcontent&colname="+colName+"&sitename="+siteName;
        // Server.Transfer runs ContentEdit.aspx within this request. The query string in the URL
        // supplies the addcontent, column and site values that page reads.
        Server.Transfer(url);
    }

    protected void btnHide_Click(object sender, EventArgs e)
    {
        if (!isReady) return;
        ArrayList recIdList = _GetSelectedArray();
        // true hides and false exposes. Both act on the ids gathered from the checked rows; an
        // empty list is passed when nothing is checked.
        _contEdit.ShowOrHide(recIdList,true);
        _DataBind();
    }
    protected void btnExpose_Click(object sender, EventArgs e)
    {
        if (!isReady) return;
        ArrayList recIdList = _GetSelectedArray();
        _contEdit.ShowOrHide(recIdList,false);
        _DataBind();
    }
    protected void btnDelete_Click(object sender, EventArgs e)
    {
        if (!isReady) return;
        ArrayList recIdList = _GetSelectedArray();
        _contEdit.Delete(recIdList);
        _DataBind();
    }

    /// <summary>
    /// Reads each checked row's id from its hidden hfRecId input. Only rows on the current grid
    /// page are visited, so checks on other pages are not collected.
    /// </summary>
    private ArrayList _GetSelectedArray()
    {
        int recId = -1;
        ArrayList tempArray = new ArrayList();
        foreach (GridViewRow gridRow in gvContentList.Rows)
        {
            CheckBox checkControl = (CheckBox)gridRow.FindControl("ItemCheck");
            if(checkControl.Checked)
            {
               recId = Convert.ToInt32(((HtmlInputHidden)gridRow.FindControl("hfRecId")).Value);
               tempArray.Add(recId);
            }
        }
        return tempArray;
    }

    private void _DataBind()
    {
        // A null table returns before rebinding, so the grid keeps its previous contents.
        DataTable table = _contEdit.ReadAllRecords(true);
        if (table == null)
        {
            return;
        }
        gvContentList.DataSource = table;
        gvContentList.DataBind();
    }

    protected void allCheck_CheckedChanged(object sender, EventArgs e)
    {
        if (!isReady)
        {
            return;
        }
        // Sets every row checkbox on the current page to the state of the checkbox that raised the
        // event.
        CheckBox ckAllItems = (CheckBox)sender;
        foreach (GridViewRow gridRow in gvContentList.Rows)
        {
            CheckBox checkControl = (CheckBox)gridRow.FindControl("ItemCheck");
            checkControl.Checked = ckAllItems.Checked;
        }
    }

    protected void gvContentList_RowCreated(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.DataRow || e.Row.RowType == DataControlRowType.Header)
        {
            // The same cells are hidden in header and data rows so that the headings stay aligned
            // with their columns.
            e.Row.Cells[3].Visible = false;
            e.Row.Cells[4].Visible = false;
        }
    }
    protected void gvContentList_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
        if (!isReady)
        {
            return;
        }
        // The new page index must be set before rebinding, or the old page is shown again.
        gvContentList.PageIndex = e.NewPageIndex;
        _DataBind();
    }
}
