/*
 * Builds the HTML tree of site content columns from the content-source definition file named by
 * SitePath.CSDFile. The constructor loads that file and sets _isReady only when the load succeeds,
 * so OutputTree must only be called on a ready instance, since it reads csRoot directly.
 * OutputTree adds a root node labelled with the root's dbName attribute, then AddTree walks the
 * XML recursively: columnSet elements become folder nodes whose children are added beneath them,
 * column elements become leaf nodes, and all other elements are skipped. The nodeNum field is
 * shared across the recursion to give every node a distinct id.
 */
using System.Web;
using System.Xml;
using CommonCore;
using ElviBex;
using BYXX_oboutTree;
using Allavia.WebIntelli.Common;

namespace SiteCore
{
    //===========================================
    //ColumnTreeView    栏目树视图类
    public class ColumnTreeView:GenericBaseClass
    {
        private BYTree oTree = null;
        private XmlDom ColDom = null;
        private XmlDomNode csRoot = null;
        /// <summary>
        /// Counter shared by every AddTree call in one OutputTree run; it produces the node ids
        /// node0, node1, ... in document order.
        /// </summary>
        private int nodeNum = 0;
        //构造函数
        public ColumnTreeView()
        {
            _isReady = false;
            ColDom = new XmlDom();
            ColDom.Load(SitePath.CSDFile);
            if (!ColDom.IsReady) return;
            csRoot = ColDom.RootNode;
            _isReady = true;
        }

        private static string IconsPath = "style/tree/icons";       //图标路径
        private static string ScriptPath = "style/tree/script";    //脚本路径
        private static string StylePath = "style/tree/style/win2003L";    //CSS路径

        //输出树
        public string OutputTree()
        {
            string OutputStr = "";
            // Reset on each call, so repeated calls to OutputTree produce the same ids for the
            // same file.
            nodeNum = 0;
            string pid = "root";
            string rootTitle = csRoot.GetAttr("dbName");
            string rootText = "<span id='" + rootTitle + "' value = '" + rootTitle + "' title='(站点内容栏目)' style='cursor: pointer;'>(站点内容栏目)</span>";

            //***** 初始化 *****
            oTree = new BYTree();
            oTree.AddRootNode(rootText, true, "Site_Run.gif");

            // Top-level children hang under the id "root", which is the id used for the root
            // node's children.
            AddTree(csRoot, pid, rootTitle);

            OutputStr = oTree.OutPutTree(IconsPath, ScriptPath, StylePath);
            oTree.Dispose();

            return OutputStr;
        }

        private void AddTree(System.Xml.XmlNode pnode, string pid, string pname)
        {
            string node = "", nameStr = "", titleStr = "", showStr = "", nodeImg = "";
            XmlNode curNode = pnode.FirstChild;

            while (curNode != null)
            {
                // Only columnSet and column elements become nodes; other elements, such as
                // comments or text, are skipped without consuming a number.
                if (curNode.Name != "columnSet" && curNode.Name != "column")
                {
                    curNode = curNode.NextSibling;
                    continue;
                }

                // Post-increment: with nodeNum at 3 this node gets "node3" and the next gets
                // "node4", even across recursion levels.
                node = "node" + nodeNum++;

                // columnSet and column elements must carry name and title attributes; a missing
                // one makes Attributes[...] null and the .Value access throws.
                nameStr = HttpUtility.HtmlEncode(curNode.Attributes["name"].Value);
                titleStr = HttpUtility.HtmlEncode(curNode.Attributes["title"].Value);

                showStr = "<span id='" + node + "' value = '" + nameStr + "' title='" + titleStr + "' ";
                if (curNode.Name == "columnSet")
                {
                    showStr += "style='cursor: pointer;'>" + titleStr + "</span>";
                    nodeImg = "Folder.gif";
                    // The folder is added before recursing, so its id already exists when its
                    // children reference it as their parent.
                    oTree.AddNode(pid, node, showStr, true, nodeImg);

                    //**** 递归添加其下的元素 ****
                    AddTree(curNode, node, nameStr);
                }
                else
                {
                    // Only leaf columns get the double-click handler; folders only expand.
                    showStr += "style='cursor: pointer;' ondblclick=\"dbClick();\">" + titleStr + "</span>";
                    nodeImg = "notebook.gif";
                    oTree.AddNode(pid, node, showStr, true, nodeImg);
                }

                curNode = curNode.NextSibling;
            }
        }
    }
}
