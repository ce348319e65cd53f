public partial class CommonUI_FileTree
{
	protected global::System.Web.UI.WebControls.HiddenField hfSiteUrl;

	protected global::System.Web.UI.WebControls.Literal liTreeView;
}
