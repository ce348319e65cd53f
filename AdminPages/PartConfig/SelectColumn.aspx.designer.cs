public partial class PartConfig_SelectColumn
{
	protected global::System.Web.UI.WebControls.ListBox lstColumns;

	protected global::System.Web.UI.WebControls.Label lbResult;
}
