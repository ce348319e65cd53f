public partial class FileManage_FileTree
{
	protected global::System.Web.UI.WebControls.HiddenField hfSiteUrl;

	protected global::System.Web.UI.WebControls.Literal liTreeView;
}
