public partial class PartConfig_ContentList
{
	protected global::System.Web.UI.WebControls.Label lbInfo;

	protected global::System.Web.UI.WebControls.Label lbColumnPath;

	protected global::System.Web.UI.WebControls.Button btnAdd;

	protected global::System.Web.UI.WebControls.GridView gvContentList;
}
