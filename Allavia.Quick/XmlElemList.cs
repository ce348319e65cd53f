/*
 * Wraps an XmlNodeList given to the constructor, holding it in the private field _list.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Allavia.Quick {
    public class XmlElemList {
        private System.Xml.XmlNodeList _list = null;
        public XmlElemList( System.Xml.XmlNodeList list ) {
            _list = list;
        }
    }
}
