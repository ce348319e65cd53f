/*
 * Edits the look of one part: title, border template and colour, part template, the "more" link,
 * margins and size. Page_Load builds a PartConfigAccess from the query string. On first load only,
 * it fills the controls from the part's parameter collection, while the border template, part
 * template and border colour travel in hidden fields. btnConfirm_Click reads the controls and
 * hidden fields into a new collection, hands it to SetParameCol and calls InsertStyle. It then
 * closes the window with a script.
 */
using System;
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


public partial class PartConfig_Style : System.Web.UI.Page
{
    
    
    #region 内部变量
    private String siteName;                //当前站点名
    private String partName;                //部件名字
    private String ctrlId;                  //编辑部件的服务器ID
    private String pagePath;                //当前页面路径
    private PartConfigAccess pca;           //部件配置访问类
    private XmlDoc bdTempDom;               //边框模版dom对象


    // 布尔值，指示是否可以对Page上的控件进行安全访问
    private Boolean isReady = false; 
    #endregion

    #region 页面事件处理使用
    protected void Page_Load(object sender, EventArgs e)
    {
        siteName = NowRequest.Get("sitename");
        pagePath = NowRequest.Get("pagepath");
        ctrlId = NowRequest.Get("ctrlid");
        partName = "";

        // 新建部件配置访问，当且仅当所有配置参数有效时IsReady成员值为真
        pca = new PartConfigAccess(siteName, pagePath, ctrlId, partName);
        if (!pca.IsReady)
        {
            // 某些配置参数不可用，不能对部件样式进行访问
            lbResult.Text = "参数错误或内部错误，无法访问部件配置";
            return;
        }

        // The part name comes from PartConfigAccess rather than the request, because an empty name
        // was passed in.
        hfPartName.Value = pca.PartName;


        // Set before the first-load check, so postbacks, which skip the filling below, can still
        // save.
        isReady = true;
        if (!IsPostBack)    //首次打开页面
        {
            if (pca.PartTitle != "")
            {
                lbPartName.Text = "[" + pca.PartTitle + " 部件]";
            }

            //数据绑定
            NameValueCollection nvc;
            String value;
            Boolean bool_value;

            nvc = pca.GetParameCol();
            
            tbTitleText.Text = DataDo.Get("titleText", nvc);    //标题文字


            bool_value = DataDo.GetBool("hasBorder", nvc);      //是否有边框
            if (bool_value)
            {
                hfBdTemp.Value = nvc["borderTemplate"];     //边框模版文件路径
            }
            else
            {
                // "b000" means no border; btnConfirm_Click turns it back into hasBorder false with
                // no borderTemplate entry.
                hfBdTemp.Value = "b000";                    //无边框
            }

            hfSyTemp.Value = DataDo.Get("partTemplate", nvc);    //部件模版表名

            value = DataDo.Get("borderColor", nvc);             //边框色彩代码
            if (value == "")
            {
                // Grey is the fallback when no colour is stored. The same value goes to the select
                // box and to the hidden field that btnConfirm_Click reads.
                value = "#808080";
            }
            sltBdColor.Value = value;
            hfBdColor.Value = value;
            // TrimStart and then a fresh '#' leave exactly one leading '#': "#808080" and "808080"
            // both yield "background:#808080".
            sltBdColor.Attributes.Add("style", "background:#" + value.TrimStart('#'));  //颜色选择框色彩


            lstMoreLinkMode.SelectedValue = DataDo.Get("moreLink_Mode", nvc);           //链接模式
            tbMoreLinkShowText.Text = DataDo.Get("moreLink_ShowText", nvc);             //链接显示文字
            chkMoreNewOpen.Checked = DataDo.GetBool("moreLink_IsNewOpen", nvc);         //是否打开新窗口
            tbMoreLinkUrl.Text = DataDo.Get("moreLink_Url", nvc);                       //超级链接地址

            tbMarginTop.Text = DataDo.Get("marginTop", nvc);        //上边距
            tbMarginLeft.Text = DataDo.Get("marginLeft", nvc);      //左边距
            tbMarginRight.Text = DataDo.Get("marginRight", nvc);    //右边距
            tbMarginBottom.Text = DataDo.Get("marginBottom", nvc);  //下边距
                       
            value = DataDo.Get("width",nvc);          //宽度
            if (value != "")
            {
                tbWidth.Text = Todo.ToInt32(value).ToString();
            }

            value = DataDo.Get("height",nvc);         //高度
            if (value != "")
            {
                tbHeight.Text = Todo.ToInt32(value).ToString();
            }
        }
    }
    #endregion

    #region 事件处理使用的方法
    //设置样式
    protected void btnConfirm_Click(object sender, EventArgs e)
    {
        if (!isReady)
            return;

        // These hidden fields hold whatever the browser posts; an empty border or part template
        // stops the save.
        String bdTemp = hfBdTemp.Value;
        String bdColor = hfBdColor.Value;
        String partTemp = hfSyTemp.Value;

        if (bdTemp == "" || partTemp == "")
        {
            lbResult.Text = "内部错误，无法写入样式";
            return;
        }

        NameValueCollection nvc = new NameValueCollection();

        //title
        nvc.Add("titleText", tbTitleText.Text);

        //more
        nvc.Add("moreLink_Mode",lstMoreLinkMode.SelectedValue);
        nvc.Add("moreLink_ShowText", tbMoreLinkShowText.Text);
        // Stored as "true" or "false": the Boolean prints "True" or "False", and ToLower makes it
        // lower case.
        nvc.Add("moreLink_IsNewOpen", chkMoreNewOpen.Checked.ToString().ToLower());
        nvc.Add("moreLink_Url", tbMoreLinkUrl.Text);

        //templat
        nvc.Add("partTemplate", partTemp);


        // "b000" maps to hasBorder false with no borderTemplate entry; any other value counts as a
        // template and sets hasBorder true.
        if(bdTemp == "b000")
        {
            nvc.Add("hasBorder", "false");
        }
        else
        {
            nvc.Add("hasBorder", "true");
            nvc.Add("borderTemplate", bdTemp);
        }
        nvc.Add("borderColor",bdColor);

        //margin
        String margin;

        // Margins are trimmed but stored as typed, unlike width and height.
        margin = tbMarginTop.Text.Trim();
        nvc.Add("marginTop", margin);


        margin = tbMarginLeft.Text.Trim();
        nvc.Add("marginLeft", margin);


        margin = tbMarginRight.Text.Trim();
        nvc.Add("marginRight", margin);


        margin = tbMarginBottom.Text.Trim();
        nvc.Add("marginBottom", margin);


        //size
        String size;

        size = tbWidth.Text;
        if(size != "")
        {
            size = Todo.ToInt32(size).ToString();
        }
        nvc.Add("width", size);
      
        
        size = tbHeight.Text;
        if(size != "")
        {
            size = Todo.ToInt32(size).ToString();
        }
        nvc.Add("height", size);


        pca.SetParameCol(nvc);
        pca.InsertStyle();
        
        
        // Response.End stops the request after the closing script, so the page is not rendered.
        Response.Write("<script type='text/javascript'>window.returnValue='ok;';window.close();</script>");
        Response.End();
    }
    #endregion
}
