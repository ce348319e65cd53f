public partial class PartConfig_ContentEdit
{
	protected global::System.Web.UI.WebControls.Label lbHeading;

	protected global::System.Web.UI.WebControls.Label lbColumnPath;

	protected global::System.Web.UI.WebControls.Label lbInfo;

	protected global::System.Web.UI.WebControls.Panel pnForm;
}
