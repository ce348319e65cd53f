/*
 * Fills lstColumns with the columns of the site named in the query string, showing each column's
 * title path and posting back its name. This happens on first load only; postbacks keep the list
 * from view state.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Allavia.WebIntelli;
using Allavia.WebIntelli.Core;
using Allavia.Quick;

public partial class PartConfig_SelectColumn : System.Web.UI.Page
{
    #region 页面事件处理使用
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!IsPostBack)
            {
                String siteName = NowRequest.Get("sitename");
                WebSite web = SiteManage.Sites[siteName];

                ColumnTreeView ctv = new ColumnTreeView(web);
                lstColumns.DataSource = ctv.GetListTable();
                lstColumns.DataTextField = "colTitlePath";
                lstColumns.DataValueField = "colName";
                lstColumns.DataBind();

            }
        }
        catch (Exception ex)
        {
            // Any failure while building the list leaves it unfilled and shows this message.
            lbResult.Text = "内部错误，无法显示栏目列表";
            Todo.DebugOut("未知异常：" + ex.Message);
        }
    }
    #endregion
}
