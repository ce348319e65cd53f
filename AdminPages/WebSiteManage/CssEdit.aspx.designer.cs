public partial class WebSiteManage_CssEdit
{
	protected global::System.Web.UI.WebControls.Label lbInfo;

	protected global::System.Web.UI.WebControls.Label lbFileName;

	protected global::System.Web.UI.WebControls.HiddenField hfPagePath;

	protected global::System.Web.UI.WebControls.HiddenField hfSiteRootUrl;
}
