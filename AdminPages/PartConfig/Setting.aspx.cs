/*
 * Edits the settings of one part on a page. Page_Load builds a PartConfigAccess from the query
 * string. It reads the setting table on first load, or takes it from Session on a postback, and
 * renders it into ContentArea as a form on each request. btnConfirm_Click copies the posted form
 * back into the table and writes it through WriteSettingTable.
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
using Allavia.WebIntelli.Common;
using Allavia.Quick;

public partial class PartConfig_Setting : System.Web.UI.Page
{
    #region 内部变量
    private PartConfigAccess _pca;
    private FormDataAccess _fda;

    //布尔值，指示页面并不就绪，是否能进行安全访问
    private Boolean isReady = false;
    #endregion



    #region 页面事件处理使用
    protected void Page_Load(object sender, EventArgs e)
    {
        String sitename = NowRequest.Get("sitename");
        String partname = NowRequest.Get("partname");
        String ctrlid = NowRequest.Get("ctrlid");
        String pagepath = NowRequest.Get("pagepath");

        _pca = new PartConfigAccess(sitename, pagepath, ctrlid, partname);
        if (!_pca.IsReady)
        {
            //参数错误
            return;
        }


        DataTable settingTable = null;
        // One fixed Session key holds the table between postbacks; a missing entry makes the page
        // read it again from the part.
        if (!IsPostBack || Session["PartSetting_SettingTable"]==null)
        {
            settingTable = _pca.ReadSettingTable();
            if (settingTable == null)
            {
                lbResult.Text = "该部件没有配置项";
                return;
            }
            Session["PartSetting_SettingTable"] = settingTable;
        }
        else
        {
            settingTable = Session["PartSetting_SettingTable"] as DataTable;
        }

        if (_pca.PartTitle != "")
        {
            lbPartName.Text = "[" + _pca.PartTitle + " 部件]";
        }


        _fda = new FormDataAccess(settingTable, ContentArea);

        _fda.FormTableCssClass = "FormTable";
        _fda.LableCellCssClass = "LableCol";
        _fda.ControlCellCssClass = "CtrlCol";
        _fda.HtmlEditorBasePath = "~/Admin/FCKeditor/";

        _fda.RenderForm();



        // Stays false when PartConfigAccess was not ready or the part has no setting table, so
        // saving is refused.
        isReady = true;
     
    }
    #endregion

    #region 事件处理
    protected void btnConfirm_Click(object sender, EventArgs e)
    {
        if (!isReady)
        {
            lbResult.Text = "内部操作对象错误，保存设置值失败";
            return;
        }


        _fda.SaveForm();
        DataTable dt = _fda.FormData;

        Boolean result = _pca.WriteSettingTable(dt);

        if (result)
        {
            // The script goes out through the literal with the rest of the page, closes the window
            // and passes 'OK;' back as window.returnValue.
            ltrScript.Text = "<script type='text/javascript'> window.returnValue='OK;'; window.close();</script>";
            return;
        }
        lbResult.Text = "内部错误，保存设置值失败";
    }
    #endregion
}
