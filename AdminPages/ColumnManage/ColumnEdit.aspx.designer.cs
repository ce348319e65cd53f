public partial class ColumnManage_ColumnEdit
{
	protected global::System.Web.UI.WebControls.Label lbInfo;

	protected global::System.Web.UI.WebControls.Label lbColumnPath;

	protected global::System.Web.UI.HtmlControls.HtmlInputButton btnAddField;

	protected global::System.Web.UI.WebControls.GridView ColumnFields;
}
