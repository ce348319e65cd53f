public partial class PartConfig_Style
{
	protected global::System.Web.UI.WebControls.Label lbResult;

	protected global::System.Web.UI.WebControls.Label lbPartName;

	protected global::System.Web.UI.WebControls.HiddenField hfPartName;

	protected global::System.Web.UI.WebControls.HiddenField hfBdTemp;

	protected global::System.Web.UI.WebControls.HiddenField hfSyTemp;

	protected global::System.Web.UI.WebControls.HiddenField hfBdColor;

	protected global::System.Web.UI.WebControls.TextBox tbTitleText;

	protected global::System.Web.UI.WebControls.TextBox tbMoreLinkShowText;

	protected global::System.Web.UI.WebControls.TextBox tbMoreLinkUrl;

	protected global::System.Web.UI.WebControls.TextBox tbMarginTop;

	protected global::System.Web.UI.WebControls.TextBox tbMarginLeft;

	protected global::System.Web.UI.WebControls.TextBox tbMarginRight;

	protected global::System.Web.UI.WebControls.TextBox tbMarginBottom;

	protected global::System.Web.UI.WebControls.TextBox tbWidth;

	protected global::System.Web.UI.WebControls.TextBox tbHeight;

	protected global::System.Web.UI.HtmlControls.HtmlInputText sltBdColor;

	protected global::System.Web.UI.WebControls.DropDownList lstMoreLinkMode;

	protected global::System.Web.UI.WebControls.CheckBox chkMoreNewOpen;
}
