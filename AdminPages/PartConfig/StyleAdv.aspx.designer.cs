public partial class PartConfig_StyleAdv
{
	protected global::System.Web.UI.WebControls.Label lbResult;

	protected global::System.Web.UI.WebControls.TextBox txtCssText;

	protected global::System.Web.UI.WebControls.TextBox txtPartHtml;
}
