// Stand-in for the FCKeditor.Net control (FredCK.FCKeditorV2.FCKeditor), which cannot be had here.
// It carries only the members the form builders (002/016 FormDataAccess) set, renders the value
// in a plain <textarea> named by the control's UniqueID, and takes the posted text back into Value.
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace FredCK.FCKeditorV2
{
    public class FCKeditor : Control, IPostBackDataHandler
    {
        public string Value { get; set; } = "";
        public string BasePath { get; set; } = "~/FCKeditor/";
        public string ToolbarSet { get; set; } = "Default";
        public string SkinPath { get; set; } = "";
        public string DefaultLanguage { get; set; } = "en";
        public bool AutoDetectLanguage { get; set; } = true;
        public Unit Height { get; set; } = Unit.Pixel(200);

        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);
            if (Page != null) Page.RegisterRequiresPostBack(this);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<textarea name=\"" + UniqueID + "\" id=\"" + ClientID + "\" style=\"width:100%;height:" + Height + "\">");
            writer.Write(HttpUtility.HtmlEncode(Value));
            writer.Write("</textarea>");
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[postDataKey];
            if (posted == null) return false;
            Value = posted;
            return true;
        }

        public void RaisePostDataChangedEvent() { }
    }
}
