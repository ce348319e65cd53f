/*
 * Adds or edits one record of a column through a form generated from that record's DataTable. On
 * the first request it reads the column definition and the record, then stores the ContentEdit
 * object and the table in session under a key built from site, column and record id. Postbacks
 * reuse both, so posted values land in the same table. _isReady is set only after the form is
 * rendered, and btnSave_Click refuses to save without it, then writes the record and returns to
 * the content list.
 */
using Allavia.Quick;
using System;
using System.Data;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Allavia.WebIntelli.Common;
using Allavia.WebIntelli.Core;
using ContentEdit = CommonCore.ContentEdit;

/// <summary>
/// 栏目内容编辑页
/// </summary>
public partial class ColumnManage_ContentEdit : System.Web.UI.Page
{
    private string colName;
    private string siteName;
    private string opType;

    private ContentEdit _contEdit;
    private FormDataAccess _fda;
    private bool _isReady = false;

    protected void Page_Load(object sender, EventArgs e)
    {
        colName = NowRequest.Get("colName");
        siteName = NowRequest.Get("sitename");
        opType = NowRequest.Get("optype");
        // -2 is the default when recid is absent. It fails the recId >= 0 test for editing, while
        // adding replaces it with -1.
        int recId = NowRequest.GetInt("recid",-2);
        if (colName == "" || siteName == "")
        {
            lbInfo.Text = "参数错误，读取内容失败";
            return;
        }

        if (opType == "addcontent")
        {
            Title = lbHeading.Text = "添加内容";
            recId = -1;
        }
        else if (opType == "editcontent" && recId >= 0)
        {
            Title = lbHeading.Text = "编辑内容";
        }
        else
        {
            lbInfo.Text = "参数错误，读取内容失败";
            return;
        }

        DataTable contTable = null;
        // 每个站点、栏目与记录各用一份会话数据，同时打开的编辑页互不影响
        string stateKey = "_" + siteName + "_" + colName + "_" + recId;
        // Data is also reloaded on a postback whose session entries are gone, so an expired
        // session re-reads the record instead of using null objects.
        if (!IsPostBack || Session["ColumnManage_ContentEdit_ContTable" + stateKey]==null || Session["ColumnManage_ContentEdit_ContentEdit" + stateKey]==null)
        {
            //读取和添加都是获得站点对象
            WebSite site = SiteManage.Sites[siteName];
            if (site == null || site.Columns == null)
            {
                lbInfo.Text = "参数错误，没有找到站点";
                return;
            }
            ColumnManage columns = site.Columns;

            //单行单栏时,样式判断
            bool isSingleLine = Todo.ToBool(columns.GetColumnParame(colName, "isSingleLine"));
            // For single-line columns the cancel button is hidden and the link points to that
            // column's field editor; otherwise the link is hidden.
            if (isSingleLine)
            {
                btnCancel.Visible = false;
                lkColumnEdit.HRef = "ColumnEdit.aspx?colname=" + colName + "&sitename=" + siteName;
            }
            else
            {
                lkColumnEdit.Visible = false;
            }

            //读取栏目路径
            string colPath = columns.GetColumnPath(colName);
            if (colPath == "")
            {
                lbColumnPath.Text = "";
                lbInfo.Text = "参数错误，没有找到栏目";
                return;
            }
            else
            {
                lbColumnPath.Text = "[" + colPath + "]";
            }

            //读取数据表
            string colXmlStr = columns.GetColumnXmlCopy(colName);
            _contEdit = new ContentEdit(colName, site.DbConnStr, "", colXmlStr);
            // For an add, ReadOneRecord receives -1. A null result stops the page before anything
            // is stored in session.
            contTable = _contEdit.ReadOneRecord(recId);
            if (contTable == null)
            {
                lbInfo.Text = "内部错误，没有读取到数据";
                return;
            }
            Session["ColumnManage_ContentEdit_ContentEdit" + stateKey] = _contEdit;
            Session["ColumnManage_ContentEdit_ContTable" + stateKey] = contTable;
        }
        else
        {
            _contEdit = Session["ColumnManage_ContentEdit_ContentEdit" + stateKey] as ContentEdit;
            contTable = Session["ColumnManage_ContentEdit_ContTable" + stateKey] as DataTable;
        }
        // The form is rebuilt on every request, postbacks included, so its controls exist and
        // carry posted values when the save handler runs.
        _fda = new FormDataAccess(contTable, pnForm);
        _fda.FormTableCssClass = "FormTable";
        _fda.LableCellCssClass = "LableCol";
        _fda.ControlCellCssClass = "CtrlCol";
        _fda.HtmlEditorBasePath = "~/Admin/FCKeditor/";
        _fda.RenderForm();
        _isReady = true;
    }

    protected void btnSave_Click(object sender, EventArgs e)
    {
        if (!_isReady)
        {
            lbInfo.Text = "内部错误，无法保存数据";
            return;
        }
        // SaveForm moves the posted control values into FormData, which is then passed to
        // WriteRecord. On success the browser returns to the list for the same site and column.
        _fda.SaveForm();
        DataTable table = _fda.FormData;
        bool isOk = _contEdit.WriteRecord(table);
        if (isOk)
        {
            Response.Redirect("ContentList.aspx?colname=" + colName+ "&sitename=" + siteName);
            return;
        }
        else
        {
            lbInfo.Text = "内部错误，保存内容失败";
            return;
        }
    }
}
