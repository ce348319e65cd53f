public partial class PartConfig_Float
{
	protected global::System.Web.UI.WebControls.Label lbResult;

	protected global::System.Web.UI.WebControls.Label lbPartName;

	protected global::System.Web.UI.WebControls.CheckBox cnkFloat;

	protected global::System.Web.UI.WebControls.DropDownList lstFloatMode;

	protected global::System.Web.UI.WebControls.DropDownList lstDirection;

	protected global::System.Web.UI.WebControls.TextBox tbPosX;

	protected global::System.Web.UI.WebControls.TextBox tbPosY;

	protected global::System.Web.UI.WebControls.TextBox tbWidth;

	protected global::System.Web.UI.WebControls.TextBox tbHeight;
}
