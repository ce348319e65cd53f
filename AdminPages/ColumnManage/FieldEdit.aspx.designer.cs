public partial class ColumnManage_FieldEdit
{
	protected global::System.Web.UI.WebControls.Label lbHeading;

	protected global::System.Web.UI.WebControls.HiddenField hfNewName;

	protected global::System.Web.UI.HtmlControls.HtmlInputText tbTitle;

	protected global::System.Web.UI.HtmlControls.HtmlSelect lstSelectType;

	protected global::System.Web.UI.HtmlControls.HtmlSelect lstSelectVisible;

	protected global::System.Web.UI.WebControls.CheckBox ckIsHide;

	protected global::System.Web.UI.WebControls.CheckBox ckAllowBlank;

	protected global::System.Web.UI.HtmlControls.HtmlInputButton btnConfirm;
}
