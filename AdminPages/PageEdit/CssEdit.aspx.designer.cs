public partial class PageEdit_CssEdit
{
	protected global::System.Web.UI.WebControls.Label lbInfo;

	protected global::System.Web.UI.WebControls.Label lbFileName;

	protected global::System.Web.UI.WebControls.TextBox tbFileContent;

	protected global::System.Web.UI.WebControls.Button btnSave;
}
