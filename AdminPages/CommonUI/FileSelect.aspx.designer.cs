public partial class CommonUI_FileSelect
{
	protected global::System.Web.UI.WebControls.TextBox tbSelect;

	protected global::System.Web.UI.WebControls.CheckBox chkUpload;

	protected global::System.Web.UI.WebControls.FileUpload fuUpload;

	protected global::System.Web.UI.WebControls.Label lbResult;
}
