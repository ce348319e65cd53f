public partial class PageEdit_HtmlCode
{
	protected global::System.Web.UI.WebControls.Label lbInfo;

	protected global::System.Web.UI.WebControls.TextBox tbFileContent;

	protected global::System.Web.UI.WebControls.HiddenField hfHtmlText;

	protected global::System.Web.UI.WebControls.Button btnSave;
}
