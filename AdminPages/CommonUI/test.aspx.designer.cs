public partial class CommonUI_test
{
	protected global::System.Web.UI.WebControls.TextBox tbSiteName;

	protected global::System.Web.UI.WebControls.TextBox tbPagePath;

	protected global::System.Web.UI.WebControls.Label lbResult;
}
