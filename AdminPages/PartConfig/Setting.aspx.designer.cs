public partial class PartConfig_Setting
{
	protected global::System.Web.UI.WebControls.Label lbPartName;

	protected global::System.Web.UI.WebControls.Label lbResult;

	protected global::System.Web.UI.WebControls.Panel ContentArea;

	protected global::System.Web.UI.WebControls.Literal ltrScript;
}
