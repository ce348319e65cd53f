public partial class RenderAdmin_WebSiteManage_MainPageEditor
{
	protected global::System.Web.UI.WebControls.Label lbInfo;

	protected global::System.Web.UI.WebControls.HiddenField hfPagePath;

	protected global::System.Web.UI.WebControls.HiddenField hfSiteRootUrl;

	protected global::System.Web.UI.WebControls.HiddenField hfFactoryRootUrl;
}
