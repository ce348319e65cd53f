namespace Allavia.WebIntelli.Site
{
	public partial class AppendPart
	{
		protected global::System.Web.UI.WebControls.HiddenField hfPagePath;

		protected global::System.Web.UI.HtmlControls.HtmlControl PartCase;
	}
}
