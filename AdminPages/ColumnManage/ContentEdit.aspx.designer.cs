public partial class ColumnManage_ContentEdit
{
	protected global::System.Web.UI.WebControls.Label lbHeading;

	protected global::System.Web.UI.WebControls.Label lbColumnPath;

	protected global::System.Web.UI.WebControls.Label lbInfo;

	protected global::System.Web.UI.HtmlControls.HtmlAnchor lkColumnEdit;

	protected global::System.Web.UI.HtmlControls.HtmlInputButton btnCancel;

	protected global::System.Web.UI.WebControls.Panel pnForm;
}
