// Stand-in for the obout tree control (BYXX_oboutTree.BYTree), which cannot be had here.
// It keeps the nodes it is given and writes them as nested <ul> lists, each node's HTML as given.
// A node with a sub-tree URL gets an empty list that loads that URL's output when it is opened;
// a node that can open shows a +/- sign, and a click on its sign or its HTML opens or closes it.
using System;
using System.Collections.Generic;
using System.Text;

namespace BYXX_oboutTree
{
    public class BYTree : IDisposable
    {
        private class Node
        {
            public string Id, Html, Icon, SubTreeUrl;
            public bool Expanded;
            public List<Node> Children = new List<Node>();
        }

        private readonly Dictionary<string, Node> nodes = new Dictionary<string, Node>();
        private readonly Node root = new Node { Id = "root", Expanded = true };

        /// <summary>When true, only the nodes under "root" are written, to be placed into an opened node.</summary>
        public bool IsSubTree { get; set; }

        public BYTree()
        {
            nodes["root"] = root;
        }

        public void AddRootNode(string html, bool expanded, string icon)
        {
            root.Html = html;
            root.Expanded = expanded;
            root.Icon = icon;
        }

        public void AddNode(string parentId, string id, string html, bool expanded, string icon)
        {
            AddNode(parentId, id, html, expanded, icon, null);
        }

        public void AddNode(string parentId, string id, string html, bool expanded, string icon, string subTreeUrl)
        {
            Node parent;
            if (parentId == null || !nodes.TryGetValue(parentId, out parent)) parent = root;
            Node node = new Node { Id = id, Html = html, Expanded = expanded, Icon = icon, SubTreeUrl = subTreeUrl };
            parent.Children.Add(node);
            nodes[id] = node;
        }

        public string OutPutTree(string iconsPath, string scriptPath, string stylePath)
        {
            StringBuilder sb = new StringBuilder();
            if (IsSubTree)
            {
                WriteChildren(sb, root, iconsPath);
                return sb.ToString();
            }
            sb.Append("<script type=\"text/javascript\">function byTreeToggle(a){var li=a.parentNode,ul=li.getElementsByTagName('ul')[0];"
                + "if(!ul)return;var u=li.getAttribute('data-url');if(u&&!li.getAttribute('data-loaded')){li.setAttribute('data-loaded','1');"
                + "var x=new XMLHttpRequest();x.open('GET',u,false);x.send(null);ul.innerHTML=x.responseText;}"
                + "ul.style.display=ul.style.display=='none'?'':'none';li.firstChild.lastChild.innerHTML=ul.style.display=='none'?'+':'-';}</script>");
            sb.Append("<ul class=\"bytree\">");
            WriteNode(sb, root, iconsPath);
            sb.Append("</ul>");
            return sb.ToString();
        }

        private void WriteNode(StringBuilder sb, Node node, string iconsPath)
        {
            sb.Append("<li id=\"").Append(node.Id).Append("\"");
            if (!string.IsNullOrEmpty(node.SubTreeUrl)) sb.Append(" data-url=\"").Append(node.SubTreeUrl).Append("\"");
            sb.Append("><a href=\"javascript:void(0)\" onclick=\"byTreeToggle(this)\">");
            if (!string.IsNullOrEmpty(node.Icon)) sb.Append("<img src=\"").Append(iconsPath).Append("/").Append(node.Icon).Append("\" alt=\"\" />");
            bool openable = node.Children.Count > 0 || !string.IsNullOrEmpty(node.SubTreeUrl);
            sb.Append("<b>").Append(openable ? (node.Expanded ? "-" : "+") : "").Append("</b></a>");
            if (!openable) sb.Append(node.Html);
            else
            {
                sb.Append("<span onclick=\"byTreeToggle(this)\">").Append(node.Html).Append("</span>");
                sb.Append("<ul").Append(node.Expanded ? "" : " style=\"display:none\"").Append(">");
                WriteChildren(sb, node, iconsPath);
                sb.Append("</ul>");
            }
            sb.Append("</li>");
        }

        private void WriteChildren(StringBuilder sb, Node node, string iconsPath)
        {
            foreach (Node child in node.Children) WriteNode(sb, child, iconsPath);
        }

        public void Dispose()
        {
            nodes.Clear();
            root.Children.Clear();
        }
    }
}
