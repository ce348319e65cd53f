/*
 * Shows the CSS and HTML that make up one part on a page, with no handler that writes anything
 * back. PartConfigAccess.ReadCssAndHtml returns the part's and the border's CSS, plus the border's
 * front and behind HTML that go around the part's HTML. The page joins them into two text boxes.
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

public partial class PartConfig_StyleAdv : System.Web.UI.Page
{
    
    #region 内部变量
    private String siteName;                //当前站点名
    private String partName;                //部件名字
    private String ctrlId;                  //编辑部件的服务器ID
    private String pagePath;                //当前页面路径
    private PartConfigAccess pca;           //部件配置访问类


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

        String partCss,borderCss;
        String frontHtml, partHtml, behindHtml;
        pca.ReadCssAndHtml(out partCss, out borderCss, out frontHtml, out partHtml, out behindHtml);

        // The dashed line stands on its own line between sections, so in txtCssText the part CSS
        // sits above the border CSS.
        String cssHtmlSeparator = "\n" + "-------------------------------------------------------------------" + "\n";
        txtCssText.Text = partCss + cssHtmlSeparator + borderCss;

        // The order is the border's front HTML, then the part's HTML, then the border's behind HTML.
        txtPartHtml.Text = frontHtml + cssHtmlSeparator;
        txtPartHtml.Text += partHtml + cssHtmlSeparator;
        txtPartHtml.Text += behindHtml;
    }
    #endregion

}
