/*
 * Binds a part's fields to a content column. The user picks or creates a column, pairs each part
 * field with a column field by binding an existing one or creating a new one, and saves. On first
 * load, Page_Load builds one CtrlBindColumn for the part and stores it in Session. Every button
 * handler takes that same object back through GetBindObject, so choices build up on it across
 * postbacks until btnConfirm_Click calls SaveBind. Names, titles and picked fields arrive through
 * hidden fields, and ShowTable redraws the match grid after each change.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Collections.Specialized;

using Allavia.WebIntelli;
using Allavia.WebIntelli.Core;

using Allavia.Quick;

public partial class PartMgmt_BindContent : System.Web.UI.Page
{
    #region 内部使用变量
    /// <summary>
    /// These fields are filled only on first load; on a postback BindCol stays null until
    /// GetBindObject runs.
    /// </summary>
    CtrlBindColumn BindCol;
    String pagePath;
    String ctrlId;
    String siteName;
    WebSite ws;
    #endregion

    #region 事件处理使用方法
    protected void Page_Load(object sender, EventArgs e)
    {

        /*
        服务器前端的隐藏字段
        1.标题
        2.新栏目的name属性和title属性
        3.栏目的oldName和title属性
        参数 附表变量
        */

        lbResult.Text = "";

        // Postbacks do nothing here; the handlers work from the Session copy.
        if (!IsPostBack)
        {
            ctrlId = NowRequest.Get("ctrlid");
            pagePath = NowRequest.Get("pagepath");
            siteName = NowRequest.Get("sitename");

            ws = SiteManage.Sites[siteName];
            // When the site is not found, nothing is stored in Session, and later handlers stop
            // with a message.
            if (ws == null)
                return;

            BindCol = new CtrlBindColumn(ws, pagePath, ctrlId);

            // A part that is not ready is never put in Session, so any handler that still runs
            // reports a missing object.
            if (!BindCol.IsReady)
            {
                lbResult.Text = "该部件不需要绑定内容!";
                btnSelect.Enabled = false;
                btnNewCol.Enabled = false;
                btnConfirm.Enabled = false;
                return;
            }
            hfVirColTitle.Value = BindCol.VirColumnTitle;
            if (BindCol.PartTitle != "")
            {
                lbPartName.Text = "[" + BindCol.PartTitle + " 部件]";
            }


            // When a column is already bound, its name goes into both hidden name fields, so
            // btnSelect_Click sees no change until the user picks another.
            if (BindCol.IsBindReady)
            {
                ShowTable();
                
                hfOldName.Value = BindCol.ColumnName;
                hfNewName.Value = BindCol.ColumnName;
                hfTitle.Value = BindCol.ColumnPath;
            }
            
            Session["PartBindColumn"] = BindCol;
        }

    }

    /// <summary>
    /// 选择栏目
    /// </summary>
    protected void btnSelect_Click(object sender, EventArgs e)
    {
        // 原栏目和即选中的栏目名
        String oldName = hfOldName.Value;
        String newName = hfNewName.Value;

        if (oldName == "" && newName== "")
        {
            return;
        }

        if (!this.GetBindObject("选择栏目出错!"))
        {
            return;
        }

        // Example: old "news" and new "news" skip the rebind and only refresh the grid. An empty
        // old name, with nothing bound yet, always binds.
        if (oldName == "" || oldName != newName)
        {
            try
            {
                BindCol.BindColumn(newName);
                hfOldName.Value = newName;
                hfTitle.Value = BindCol.ColumnPath;
            }
            catch (InnerAppExp ex)
            {
                lbResult.Text = "绑定栏目出错!" + ex.Output;
            }
            catch (Exception ex)
            {
                lbResult.Text = "未知异常!　原因：" + ex.Message;
            }
        }

        // The grid is refreshed even after a failed bind and shows the object's current state.
        ShowTable();
    }

    /// <summary>
    /// 新建栏目
    /// </summary>
    protected void btnNewCol_Click(object sender, EventArgs e)
    {
        // 新栏目的名字和标题
        String setName = hfNewName.Value;
        String setTitle = hfNewTitle.Value;
        // The fixed path "_" is passed for every new column.
        String colPath = "_";
        if (setName == "" || setTitle == "")
        {
            return;
        }

        if (!this.GetBindObject("选择栏目出错!"))
        {
            return;
        }

        Todo.DebugOut("bindaddcolumn.NewColumn    colPath=" + colPath +
            "    BindCol.IsReady=" +BindCol.IsReady +
        " newName=" + setName + ", newTitle= " + setTitle);
        // The name returned by NewColumn, not the one typed, is the one bound and kept in
        // hfOldName.
        setName = BindCol.NewColumn(colPath, setName, setTitle);

        BindCol.BindColumn(setName);
        hfOldName.Value = setName;
        hfTitle.Value = BindCol.ColumnPath;


        Todo.DebugOut("bindaddcolumn.NewColumn   end");

        ShowTable();
    }

    /// <summary>
    /// 绑定字段
    /// </summary>
    protected void btnBind_Click(object sender, EventArgs e)
    {

        // 部件附表变量名和内容附表字段名
        String pvName,pcName,pvheader,pchheader;
        
        try
        {
            // hfPartField and hfContField each hold "name;header"; for example, "pv1;Title" gives
            // "pv1" and "Title". A value without ';' makes arr[1] throw and lands in the catch
            // below.
            String str = hfPartField.Value;
            String[] arr = str.Split(';');
            pvName = arr[0].Trim();
            pvheader = arr[1].Trim();

            str = hfContField.Value;
            arr = str.Split(';');
            pcName = arr[0].Trim();
            pchheader = arr[1].Trim();
        }
        catch (Exception ex)
        {
            lbResult.Text = "选择字段出错!";
            Todo.DebugOut("PartMgmt_BindContent.btnBind_Click   选择字段异常：" + ex.Message);
            return;
        }

        if (!this.GetBindObject("绑定字段出错!"))
        {
            return;
        }

        try
        {
            BindCol.BindField(pvName, pvheader, pcName, pchheader);
        }
        catch (InnerAppExp ex)
        {
            lbResult.Text = "绑定字段出错!" + ex.Output;
            return;
        }


        ShowTable();
    }

    /// <summary>
    /// 新建字段
    /// </summary>
    protected void btnCreateField_Click(object sender, EventArgs e)
    {
        StringDictionary dict = new StringDictionary();
        
        // 部件附表变量名、内容附表字段名和类型
        String pvName, pcName, pvheader, pchheader, type;

        try
        {
            // Here hfPartField holds three parts. For "price;number;Price", the new field is named
            // "price", typed "number" and titled "Price", and "number" is also passed as the
            // header to BindField.
            String str = hfPartField.Value;
            String[] arr = str.Split(';');
            pvName = arr[0].Trim();
            pvheader = arr[1].Trim();
            pchheader = arr[2].Trim();
            pcName = pvName;
            type = pvheader;
        }
        catch (Exception ex)
        {
            lbResult.Text = "选择字段出错!";
            Todo.DebugOut("PartMgmt_BindContent.btnCreateField_Click   选择字段异常：" + ex.Message);
            return;
        }

        if (!this.GetBindObject("绑定字段出错!"))
        {
            return;
        }

        dict.Clear();
        dict.Add("name", pcName);
        dict.Add("title", pchheader);
        dict.Add("type", type);
        dict.Add("isSys", "false");
        dict.Add("visible", "always");
        dict.Add("notNull", "false");



        try
        {
            pcName = BindCol.CreateField(dict, true);
            // An empty name from CreateField means nothing is bound, but the grid is still
            // redrawn.
            if (pcName != "")
            {
                BindCol.BindField(pvName, pvheader, pcName, type);
            }
        }
        catch (InnerAppExp ex)
        {
            lbResult.Text = "绑定字段出错!" + ex.Output;
            return;
        }

        ShowTable();
    }

    /// <summary>
    /// 确定/保存
    /// </summary>
    protected void btnConfirm_Click(object sender, EventArgs e)
    {
        if (!this.GetBindObject("保存出错!"))
        {
            return;
        }

        try
        {
            // The bindings built up on the Session object are saved only here; an InnerAppExp
            // keeps the window open with its message.
            BindCol.SaveBind();
        }
        catch (InnerAppExp ex)
        {
            lbResult.Text = "保存出错!" + ex.Output;
            return;
        }

        lbResult.Text = "保存成功!";

        //关闭窗口
        Response.Write("<script type='text/javascript'>window.returnValue='ok;';window.close();</script>");
        // Response.End ends the request after the closing script, so the success text set above is
        // not rendered.
        Response.End();
    }

    #endregion

    #region 事件处理使用的功能

    /// <summary>
    /// 从Session获取对象操作对象
    /// </summary>
    /// <returns>读取成功返回true</returns>
    private Boolean GetBindObject(String errmsg)
    {
        // Reloads BindCol from Session for the calling handler. A stored object of another type
        // makes the cast throw, and the message shows errmsg followed by the reason.
        try
        {
            // A missing Session entry (session expired, or the site was not found on first load)
            // is reported like a bad one.
            BindCol = (CtrlBindColumn)Session["PartBindColumn"];
            if (BindCol == null)
            {
                lbResult.Text = errmsg + "操作对象不存在";
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            lbResult.Text = errmsg + "操作对象异常: " + ex.Message;
            return false;
        }
    }

    /// <summary>
    /// 刷新字段表
    /// </summary>
    private void ShowTable()
    {
        // dt stays null when BindCol is not ready; the grid then binds to nothing and the loop
        // below has no rows.
        DataTable dt = null;
        try
        {
            if (BindCol.IsReady)
            {
                dt = BindCol.MatchTable();
            }
        }
        catch (InnerAppExp ex)
        {
            lbResult.Text = "显示栏目错误!" + ex.Output;
            return;
        }
        catch (Exception ex)
        {
            lbResult.Text = "未知异常!　原因：" + ex.Message;
            return;
        }

        

        //显示绑定字段
        this.GridView1.DataSource = dt;
        this.GridView1.DataBind();


        //显示或隐藏绑定字段按钮
        for (Int32 i = 0; i < GridView1.Rows.Count; i++)
        {
            GridViewRow row = GridView1.Rows[i];
            DataRow matchRow = dt.Rows[i];

            Button btnBind = row.FindControl("btnBind") as Button;
            Button btnCreateField = row.FindControl("btnCreateField") as Button;

            String typePcv = matchRow["pCtrl"].ToString();
            // An empty pCtrl hides the bind button; otherwise its value goes into the button's
            // nameType attribute.
            if (typePcv == "")
            {
                //如果当前字段没有
                btnBind.Visible = false;
            }
            else
            {
                btnBind.Attributes["nameType"] = typePcv;
            }

            String pv = matchRow["cShow"].ToString();
            // A non-empty cShow hides the create button; otherwise that button also gets pCtrl as
            // its nameType.
            if (pv != "")
            {
                //藏新建按钮
                btnCreateField.Visible = false;
            }
            else
            {
                btnCreateField.Attributes["nameType"] = typePcv;
            }
        }
    }

    #endregion
}
