/*
 * Shows an editable form for one record of a site's column and writes it back on save. Page_Load
 * checks optype and recid and picks add mode (record -1) or edit mode. It then either builds a
 * ContentEdit from the column's XML and reads the record into a DataTable, or on a postback takes
 * both from Session. A FormDataAccess renders that table into pnForm on every request.
 * btnSave_Click, which runs after Page_Load, copies the posted form into the table and hands it to
 * ContentEdit.WriteRecord.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Allavia.WebIntelli;
using Allavia.WebIntelli.Core;
using Allavia.Quick;
using Allavia.WebIntelli.Common;
using ContentEdit = CommonCore.ContentEdit;


public partial class PartConfig_ContentEdit : System.Web.UI.Page
{
    #region 内部变量和方法
    private String colName;
    private String siteName;
    private String opType;

    private ContentEdit _contEdit;
    private FormDataAccess _fda;

    // 布尔值，指示是否可以对Page上的控件进行安全访问
    private Boolean _isReady = false;
    #endregion

    #region 页面事件处理
    protected void Page_Load(object sender, EventArgs e)
    {
        colName = NowRequest.Get("colName");
        siteName = NowRequest.Get("sitename");
        opType = NowRequest.Get("optype");
        // -2 is below zero, so if it is the value returned here, an editcontent request is turned
        // away by the check below.
        Int32 recId = NowRequest.GetInt("recid", -2);

        if (colName == "" || siteName == "")
        {
            lbInfo.Text = "参数错误，读取内容失败";
            return;
        }

        if (opType == "addcontent")
        {
            //添加内容
            lbHeading.Text = Title = "为已绑定栏目添加内容";
            // Add mode always reads record -1 whatever recid was sent, so every add page for one
            // site and column shares the state key ending in "_-1".
            recId = -1;
        }
        else if (opType == "editcontent" && recId >= 0)
        {
            //编辑内容
            lbHeading.Text = Title = "为已绑定栏目编辑内容";
        }
        else
        {
            lbInfo.Text = "参数错误，读取内容失败";
            return;
        }




        //初始化设置            对于比如点刷新之类的不需要重新对ContentEdit与数据录入控件(FormDataAccess)构建
        DataTable dt = null;
        // The ContentEdit and its table are built again only on first load or when Session has
        // lost them; otherwise the Session copies are used so the form matches the earlier render.
        // Each site, column and record has its own copies, so edit pages open at once stay apart.
        string stateKey = "_" + siteName + "_" + colName + "_" + recId;
        // Example: site "main", column "news" and record 7 give the key "_main_news_7". If either
        // entry is missing on a postback, the record is read again and both entries are replaced.
        if (!IsPostBack || Session["PartConfig_ContentEdit_ContTable" + stateKey]==null || Session["PartConfig_ContentEdit_ContentEdit" + stateKey]==null)
        {
            WebSite ws = SiteManage.Sites[siteName];
            if (ws == null || ws.Columns == null)
            {
                lbInfo.Text = "参数错误，没有找到站点";
                return;
            }
            ColumnManage columns = ws.Columns;

            String colPath = columns.GetColumnPath(colName);
            if (colPath == "")
            {
                this.lbColumnPath.Text = "";
                lbInfo.Text = "参数错误，没有找到栏目";
                return;
            }
            this.lbColumnPath.Text = "[" + colPath + "]";


            String dataXml = columns.GetColumnXmlCopy(colName);
            _contEdit = new ContentEdit(colName, ws.DbConnStr, "", dataXml);

            dt = _contEdit.ReadOneRecord(recId);
            if (dt == null)
            {
                lbInfo.Text = "内部错误，没有读取到数据";
                return;
            }

            //保存显示界面设置
            Session["PartConfig_ContentEdit_ContentEdit" + stateKey] = _contEdit;
            Session["PartConfig_ContentEdit_ContTable" + stateKey] = dt;
        }
        else
        {
            _contEdit = Session["PartConfig_ContentEdit_ContentEdit" + stateKey] as ContentEdit;
            dt = Session["PartConfig_ContentEdit_ContTable" + stateKey] as DataTable;
        }

        // The form is built and rendered on each request, postbacks included, so its controls
        // exist again before btnSave_Click runs and SaveForm works on this request's form.
        _fda = new FormDataAccess(dt, pnForm);

        _fda.FormTableCssClass = "FormTable";
        _fda.LableCellCssClass = "LableCol";
        _fda.ControlCellCssClass = "CtrlCol";
        _fda.HtmlEditorBasePath = "~/Admin/FCKeditor/";

        //显示数据录入控件
        _fda.RenderForm();


        // Reached only when every check above passed; any early return leaves it false, and saving
        // is refused.
        _isReady = true;
    }

    #endregion

    #region 按钮事件

    protected void btnSave_Click(object sender, EventArgs e)
    {
        if (!_isReady)
        {
            lbInfo.Text = "内部错误，无法保存数据";
            return;
        }


        // SaveForm runs first so that FormData, read next, is taken after the form has been saved
        // into it.
        _fda.SaveForm();
        DataTable dt = _fda.FormData;
        Boolean result =_contEdit.WriteRecord(dt);

        if (result)
        {
            //关闭窗口
            Response.Write("<script type='text/javascript'>window.parent.returnValue='ok;';window.close();</script>");
            // Response.End ends the request after the script, so the page itself is not rendered
            // and the return below is not reached.
            Response.End();
            return;
        }
        lbInfo.Text = "内部错误，保存内容失败";
    }

    #endregion
}
