public partial class FileManage_Upload
{
	protected global::System.Web.UI.WebControls.FileUpload FileUpload1;

	protected global::System.Web.UI.WebControls.CheckBox UploadCheck;

	protected global::System.Web.UI.WebControls.Label lbResult;
}
