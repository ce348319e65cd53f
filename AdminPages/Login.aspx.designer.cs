public partial class Admin_Login
{
	protected global::System.Web.UI.WebControls.Label lbResult;

	protected global::System.Web.UI.WebControls.TextBox tbLogName;

	protected global::System.Web.UI.WebControls.TextBox tbPwd;
}
