public partial class ColumnManage_ColumnTree
{
	protected global::System.Web.UI.WebControls.Literal TreeView;
}
