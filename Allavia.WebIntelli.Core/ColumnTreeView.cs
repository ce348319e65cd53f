/*
 * Builds two views of a site's column hierarchy, read from the XML root node of the site's column
 * access: an HTML tree menu produced through BYTree, and a flat DataTable of column title paths
 * and names. The constructor sets _isReady only when every link from the site to that root node is
 * present. Otherwise both public methods return "" or null. OutputTree resets the event strings,
 * node counter and tree object, then recurses through AddSubNodes. GetListTable creates a fresh
 * table and recurses through AddListItem. Both walks visit only "columnSet" and "column" children,
 * descending into a columnSet and treating a column as a leaf.
 */
using System;

using System.Data;
using System.Web;
using System.Xml;

using Allavia.Quick;
using BYXX_oboutTree;

/*
*  文件说明：
*  描  述：管理树型数据列表的树型显示
*/
namespace Allavia.WebIntelli.Core
{
    /// <summary>
    /// 管理树型数据列表的树型显示
    /// </summary>
    public class ColumnTreeView : GenericBaseClass
    {
        #region static 部分
        /// <summary>
        /// Relative web paths handed to BYTree.OutPutTree for its icons, scripts and style; shared
        /// by every instance.
        /// </summary>
        static string IconsPath = @"../style/tree/icons";
        static string ScriptPath = @"../style/tree/script";
        static string StylePath = @"../style/tree/style/win2003L";

        #endregion //end of static

        #region 构造函数
        /// <summary>
        /// If the site, its Columns, CsAccess or RootNode is null, the instance stays unready for
        /// its whole life.
        /// </summary>
        public ColumnTreeView(WebSite ws)
        {
            this._isReady = false;
            if (ws == null || ws.Columns == null || ws.Columns.CsAccess == null || ws.Columns.CsAccess.RootNode==null)
                return;
            this.csRoot = ws.Columns.CsAccess.RootNode;
            this._isReady = true;
        }
        #endregion //end of 构造函数


        #region 公开方法

        /// <summary>
        /// 输出树型菜单
        /// </summary>
        /// <returns></returns>
        public string OutputTree(string rootEvents, string colEvents, string colSetEvents)
        {
            // An unready instance gives an empty string instead of tree markup.
            if (! this._isReady )
                return "";

            // Kept in fields so the recursive AddSubNodes can append them to every label without
            // passing them down each level; they are inserted into the span markup as given.
            this.ColEvents = colEvents;
            this.ColSetEvents = colSetEvents;
            this.oTree =new  BYTree();
            // Restarting the counter makes ids begin at node0 on every call, so ids are unique
            // within one tree only.
            this.nodeNum = 0;
            // "root" becomes the tree parent id of the top-level nodes, and "_" starts their name
            // path, so a column "sports" under set "news" gets span id "_.news.sports".
            string pid = "root";
            string id = "_";
            string dspLable = "(内容栏目)";
            //输出根结点
            string rootLable = "<span id='" + id + "' value = '" + id + "' "
                + rootEvents+@" title='"+dspLable+"' style='cursor: pointer;' >"
                + dspLable + "</span>";
            this.oTree.AddRootNode(rootLable, true, "Site_Run.gif");
            //输出子结点
            this.AddSubNodes(this.csRoot, pid, id, "");

            //输出树菜单代码
            string rt=this.oTree.OutPutTree(IconsPath, ScriptPath, StylePath);

            // The tree object is rebuilt on each OutputTree call, so disposing it here leaves
            // nothing for later calls.
            this.oTree.Dispose();
            return rt;
        }

        /// <summary>
        /// pid is the tree id of the parent node, and namePath and titlePath are the dotted paths
        /// of its ancestors; the children are added depth first, so node numbers follow document
        /// order.
        /// </summary>
        private void AddSubNodes(XmlNode pnode, string pid, string namePath, string titlePath)
        {
            if (pnode == null || pnode.ChildNodes == null || pnode.ChildNodes.Count < 1)
                return;
            // The dot is added once per level so each child path is parent path + "." + own name;
            // an empty path gets no leading dot.
            if (namePath != "")
                namePath += ".";
            if (titlePath != "")
                titlePath += ".";

            XmlNode snode = pnode.FirstChild;
            while (snode != null)
            {
                // Text, comment and any other element children are skipped without using a node
                // number.
                if (snode.Name != "columnSet" && snode.Name != "column")
                {
                    snode = snode.NextSibling;
                    continue;
                }

                // Post-increment: the first node gets "node0" and the counter is left at 1.
                string id = "node" + (this.nodeNum++).ToString();
                string name = XmlDo.GetAttr("name", snode);
                string title = XmlDo.GetAttr("title", snode);

                string nPath = namePath + name;
                string tPath = titlePath + title;

                // Name and title are HTML-encoded into the markup, so a quote in either stays text.
                string lable = "<span id='" + HttpUtility.HtmlEncode(nPath) + "' value = '" + HttpUtility.HtmlEncode(name) + "' title='" + HttpUtility.HtmlEncode(tPath) + "' " ;

                string pic;
                // A columnSet gets the folder icon and recurses with its own id as the parent, so
                // its children nest under it.
                if (snode.Name == "columnSet")
                {
                    lable = lable + "style='cursor: pointer;' " + this.ColSetEvents + " >" + HttpUtility.HtmlEncode(title) + "</span>";
                    pic = "Folder.gif";
                    oTree.AddNode(pid, id, lable, true, pic,null);
                    this.AddSubNodes(snode, id, nPath, tPath);
                }
                else
                {
                    // A column is a leaf with the notebook icon and the column event attributes.
                    lable = lable+ "style='cursor: pointer;' "+this.ColEvents+" >" + HttpUtility.HtmlEncode(title) + "</span>";
                    pic = "notebook.gif";
                    oTree.AddNode(pid, id, lable, true, pic,null);
                }
                snode = snode.NextSibling;
            }
        }

        /// <summary>
        /// 列出栏目列表的列表型数据源
        /// </summary>
        /// <returns></returns>
        public DataTable GetListTable()
        {
            // Unready gives null, not an empty table.
            if (!this._isReady )
                return null;
            // A new table is created on each call, so rows from an earlier call are not carried
            // over.
            this.lstDt = DataDo.CreateDataTableBy("colTitlePath, colName");
            Todo.DebugOut("ColumnTreeView.GetListTable     lstDt=" + this.lstDt);
            // The title path starts empty, so top-level titles have no prefix, unlike the "_"
            // prefix in the tree ids.
            this.AddListItem(this.csRoot, "");
            return this.lstDt;
        }

        /// <summary>
        /// Only columns become rows; a columnSet adds just its title to the path of its
        /// descendants.
        /// </summary>
        private void AddListItem(XmlNode pnode, string titlePath)
        {
            if (pnode == null || pnode.ChildNodes == null || pnode.ChildNodes.Count < 1)
                return;
            if (titlePath != "")
                titlePath += ".";
            Todo.DebugOut("ColumnTreeView.GetListTable     titlePath=" + titlePath);
            XmlNode snode = pnode.FirstChild;
            while (snode != null)
            {
                if (snode.Name != "columnSet" && snode.Name != "column")
                {
                    snode = snode.NextSibling;
                    continue;
                }

                string name = XmlDo.GetAttr("name", snode);
                string title = XmlDo.GetAttr("title", snode);
                // A node missing its name or title is skipped, and for a columnSet its whole
                // subtree is skipped too, while AddSubNodes keeps such nodes.
                if (name == "" || title == "")
                {
                    snode = snode.NextSibling;
                    continue;
                }

                string tPath = titlePath + title;
                Todo.DebugOut("ColumnTreeView.AddListItem     cname=" + name + "   tPath=" + tPath);
                if (snode.Name == "columnSet")
                {
                    this.AddListItem( snode, tPath);
                }
                else
                {
                    // A column titled "Sports" inside a set titled "News" gives colTitlePath
                    // "News.Sports" and colName set to its name attribute.
                    DataRow nrow = this.lstDt.NewRow();
                    nrow["colTitlePath"] = tPath;
                    nrow["colName"] = name;
                    this.lstDt.Rows.Add(nrow);
                }
                snode = snode.NextSibling;
            }
        }


        #endregion 


        #region private 成员
        /// <summary>
        /// Built and disposed inside each OutputTree call.
        /// </summary>
        BYTree oTree = null;
        /// <summary>
        /// Set only by the constructor; both walks start from it.
        /// </summary>
        XmlElem csRoot=null;
        int nodeNum = 0;

        string ColEvents = "";
        string ColSetEvents = "";

        /// <summary>
        /// Filled by AddListItem and returned by GetListTable.
        /// </summary>
        DataTable lstDt ;
        #endregion //end of private 成员
    }
}
