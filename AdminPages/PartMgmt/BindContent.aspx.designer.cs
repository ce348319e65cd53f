public partial class PartMgmt_BindContent
{
	protected global::System.Web.UI.WebControls.Label lbResult;

	protected global::System.Web.UI.WebControls.Label lbPartName;

	protected global::System.Web.UI.WebControls.HiddenField hfVirColTitle;

	protected global::System.Web.UI.WebControls.HiddenField hfOldName;

	protected global::System.Web.UI.WebControls.HiddenField hfNewName;

	protected global::System.Web.UI.WebControls.HiddenField hfNewTitle;

	protected global::System.Web.UI.WebControls.HiddenField hfTitle;

	protected global::System.Web.UI.WebControls.HiddenField hfPartField;

	protected global::System.Web.UI.WebControls.HiddenField hfContField;

	protected global::System.Web.UI.WebControls.Button btnSelect;

	protected global::System.Web.UI.WebControls.Button btnNewCol;

	protected global::System.Web.UI.WebControls.Button btnConfirm;

	protected global::System.Web.UI.WebControls.GridView GridView1;
}
