/*
 * Loads and saves a page part's floating position and size. Page_Load builds a PartConfigAccess
 * from request values and, on first load, fills the form from the stored parameters.
 * btnConfirm_Click gathers the form fields into a new collection and saves it through the same
 * access object. isReady is set only after that object reports ready, so the click handler does
 * nothing otherwise.
 */
using System;
using Allavia.Quick;
using Allavia.WebIntelli.Core;

public partial class PartConfig_Float : System.Web.UI.Page
{
	private String siteName;
	private String partName;
	private String ctrlId;
	private String pagePath;
	private PartConfigAccess pca;
	private XmlDoc bdTempDom;
	private Boolean isReady = false;


	protected void Page_Load(object sender, EventArgs e)
	{
		siteName = NowRequest.Get("sitename");
		pagePath = NowRequest.Get("pagepath");
		ctrlId = NowRequest.Get("ctrlid");
		partName = NowRequest.Get("partname");
		pca = new PartConfigAccess(siteName, pagePath, ctrlId, partName);
		if (!pca.IsReady)
		{
			lbResult.Text = "参数错误或内部错误，无法访问部件配置";
			return;
		}
		isReady = true;
		if (!IsPostBack)
		{
			System.Collections.Specialized.NameValueCollection nvc = pca.GetParameCol();
			if (nvc != null)
			{
				Boolean isFloat = DataDo.GetBool("isFloat", nvc);
				if (isFloat)
				{
					cnkFloat.Checked = true;
					lstFloatMode.Enabled = true;
					tbPosX.Text = DataDo.GetInt("posX", nvc).ToString();
					tbPosX.Enabled = true;
					tbPosY.Text = DataDo.GetInt("posY", nvc).ToString();
					tbPosY.Enabled = true;
					// An empty stored width or height leaves its field blank and disabled.
					String sW = DataDo.Get("width", nvc);
					if (sW != "")
					{
						tbWidth.Text = Todo.ToInt32(sW).ToString();
						tbWidth.Enabled = true;
					}
					String sH = DataDo.Get("height", nvc);
					if (sH != "")
					{
						tbHeight.Text = Todo.ToInt32(sH).ToString();
						tbHeight.Enabled = true;
					}
				}
			}
			if (pca.PartTitle != "")
			{
				lbPartName.Text = "[" + pca.PartTitle + " 部件]";
			}
		}
	}

	protected void btnConfirm_Click(object sender, EventArgs e)
	{
		if (!isReady) return;
		System.Collections.Specialized.NameValueCollection nvc = new System.Collections.Specialized.NameValueCollection();
		// An unparsable selection is saved as -1.
		nvc.Add("floatMode", Todo.ToInt32(lstFloatMode.SelectedValue, -1).ToString());
		nvc.Add("direction", Todo.ToInt32(lstDirection.SelectedValue, -1).ToString());
		nvc.Add("posX", Todo.ToInt32(tbPosX.Text).ToString());
		nvc.Add("posY", Todo.ToInt32(tbPosY.Text).ToString());
		// A blank width or height is saved as an empty string rather than converted.
		String s = tbWidth.Text;
		if (s != "")
		{
			s = Todo.ToInt32(s).ToString();
		}
		nvc.Add("width", s);
		s = tbHeight.Text;
		if (s != "")
		{
			s = Todo.ToInt32(s).ToString();
		}
		nvc.Add("height", s);
		Boolean isOk = pca.SetFloatParames(nvc);
		if (isOk)
		{
			// On success this sets the dialog's return value and closes the window. Ending the
			// response keeps the rest of the page from rendering.
			Response.Write("<script type='text/javascript'>window.returnValue='ok;';window.close();</script>");
			Response.End();
			return;
		}
		lbResult.Text = "内部错误，设置部件浮动失败!";
	}
}
