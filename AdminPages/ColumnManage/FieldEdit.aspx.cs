using Allavia.Quick;
using System;
using System.Collections.Specialized;
using System.Data;

// 栏目字段编辑
public partial class ColumnManage_FieldEdit : System.Web.UI.Page
{
    //栏目请求参数
    private string siteName;
    private string colName;
    private string fieldName;
    private string opType;

    //栏目操作对象
    private Allavia.WebIntelli.Core.Column col;

    private StringDictionary attrs = new StringDictionary();

    private bool isReady = false;

    protected void Page_Load(object sender, EventArgs e)
    {
        //读取栏目请求参数
        siteName = NowRequest.Get("sitename");
        colName = NowRequest.Get("colname");
        fieldName = NowRequest.Get("fieldname");
        opType = NowRequest.Get("optype").ToLower();

        //获得栏目对象
        Allavia.WebIntelli.Core.WebSite site = Allavia.WebIntelli.Core.SiteManage.Sites[siteName];
        // When the site or the column is not found, the dialog closes itself and the response
        // ends, so nothing after this runs.
        if (site == null)
        {
            Response.Write("<script type='text/javascript'>window.close();</script>");
            Response.End();
            return;
        }
        col = site.Columns[colName];
        if (col == null)
        {
            Response.Write("<script type='text/javascript'>window.close();</script>");
            Response.End();
            return;
        }

        // Controls are filled only on first load so that the user's posted values reach the
        // confirm handler unchanged.
        if (!IsPostBack)
        {
            selectBind();
            if (opType == "addfield")
            {
                //添加字段操作
                Title = lbHeading.Text = "添加字段";
                btnConfirm.Value = "添加";
                // On confirm, an add always sends notNull as "true" whatever this checkbox holds.
                ckAllowBlank.Enabled = false;
                lstSelectType.Disabled = false;
            }
            else if (opType == "editfield")
            {
                //编辑字段操作
                Title = lbHeading.Text = "编辑字段";
                btnConfirm.Value = "修改";
                ckAllowBlank.Enabled = true;
                lstSelectType.Disabled = true;

                // A null result returns before isReady is set, so a later confirm on this page
                // does nothing.
                attrs = col.GetFieldAttr(colName, fieldName);
                if (attrs == null)
                {
                    return;
                }

                hfNewName.Value = attrs["name"];
                tbTitle.Value = attrs["title"];
                lstSelectType.Value = attrs["type"];
                lstSelectVisible.Value = attrs["visible"];

                // Only the exact text "true" checks the box; any other value clears it.
                string hidden = DataDo.Get("hidden", attrs);
                if (hidden == "true")
                {
                    ckIsHide.Checked = true;
                }
                else
                {
                    ckIsHide.Checked = false;
                }

                string notNull = DataDo.Get("notNull", attrs);
                if (notNull == "true")
                {
                    // A stored notNull of "true" shows as a checked ckAllowBlank, and on confirm a
                    // checked box is sent back as "true".
                    ckAllowBlank.Checked = true;
                }
                else
                {
                    ckAllowBlank.Checked = false;
                }
            }
        }
        isReady = true;
    }

    protected void btnConfirm_ServerClick(object sender, EventArgs e)
    {
        if (!isReady)
        {
            return;
        }
        string name = hfNewName.Value;
        string title = tbTitle.Value.Trim();
        string type = lstSelectType.Value.Trim();
        string visible = lstSelectVisible.Value.Trim();

        string hidden = "false";
        if (ckIsHide.Checked)
        {
            hidden = "true";
        }

        string notNull = null;
        // For editfield the checkbox decides notNull; for any other optype it is "true".
        if (opType.Equals("editfield"))
        {
            if (ckAllowBlank.Checked)
            {
                notNull = "true";
            }
            else
            {
                notNull = "false";
            }
        }
        else
        {
            notNull = "true";
        }

        // If either the name or the title passes the "Number" check, an alert is written and the
        // response ends without changing the field.
        if (Todo.Validate(name, "Number") || Todo.Validate(title, "Number"))
        {
            string strScript = "对不起！属性名/全名 不能以数字开头.";
            Response.Write("<script type='text/javascript'>alert('" + strScript + "');</script>");
            Response.End();
            return;
        }

        // StringDictionary stores its keys in lower case, and Add throws on a duplicate key; these
        // six names are distinct.
        StringDictionary cfgElem = new StringDictionary();
        cfgElem.Add("name", name);
        cfgElem.Add("title", title);
        cfgElem.Add("type", type);
        cfgElem.Add("visible", visible);
        cfgElem.Add("hidden", hidden);
        cfgElem.Add("notNull", notNull);

        string code = "";
        // Any optype other than these two leaves code empty. A failed create or update also leaves
        // it empty.
        switch (opType.ToLower())
        {
            case "addfield":
                if (col.CreateField(colName, cfgElem))
                {
                    code = "{reload:true};";
                }
                break;
            case "editfield":
                if (col.UpdateField(colName, cfgElem))
                {
                    code = "{reload:true};";
                }
                break;
        }
        Response.Write("<script type='text/javascript'>window.returnValue=" + code + "window.close();</script>");
        return;
    }

    protected void selectBind()
    {
        // The type table supplies the display titles and the stored names. A null table leaves the
        // list unfilled.
        DataTable fieldTypeTable = Allavia.WebIntelli.Common.Common.GetFieldType();
        if (fieldTypeTable == null)
        {
            return;
        }
        lstSelectType.DataSource = fieldTypeTable;
        lstSelectType.DataTextField = "title";
        lstSelectType.DataValueField = "name";
        lstSelectType.DataBind();
    }
}
