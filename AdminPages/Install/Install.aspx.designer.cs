public partial class Admin_Install_Install
{
	protected global::System.Web.UI.WebControls.Label lbInfo;

	protected global::System.Web.UI.WebControls.TextBox tbServerName;

	protected global::System.Web.UI.WebControls.TextBox tbUserName;

	protected global::System.Web.UI.WebControls.TextBox tbPwd;

	protected global::System.Web.UI.WebControls.TextBox tbDbName;

	protected global::System.Web.UI.WebControls.TextBox tbSitePath;
}
