public partial class Admin_ChangePwd
{
	protected global::System.Web.UI.WebControls.Label lbInfo;

	protected global::System.Web.UI.WebControls.TextBox tbOldPwd;

	protected global::System.Web.UI.WebControls.TextBox tbNewPwd;

	protected global::System.Web.UI.WebControls.TextBox tbRptPwd;
}
