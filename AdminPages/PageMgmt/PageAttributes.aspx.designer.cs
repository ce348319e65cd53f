public partial class PageMgmt_PageAttributes
{
	protected global::System.Web.UI.WebControls.Label lbInfo;

	protected global::System.Web.UI.WebControls.TextBox tbTitleText;

	protected global::System.Web.UI.WebControls.TextBox tbKeywords;

	protected global::System.Web.UI.WebControls.TextBox tbDescript;

	protected global::System.Web.UI.WebControls.TextBox tbBdBgColor;

	protected global::System.Web.UI.WebControls.TextBox tbBgImg;

	protected global::System.Web.UI.WebControls.TextBox tbThemeColor;

	protected global::System.Web.UI.WebControls.DropDownList lstBgImgRep;

	protected global::System.Web.UI.WebControls.CheckBox chkBgAttach;
}
