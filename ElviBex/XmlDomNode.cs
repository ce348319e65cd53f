using System;
using System.Xml;
using System.Xml.XPath;
using System.Data;
using System.Web;
using System.Collections.Specialized;

namespace ElviBex
{
    /// <summary>
    /// XML Document的节点类
    /// </summary>
    public class XmlDomNode
    {
        /// <summary>
        /// The wrapped node, shared by every member; RemoveSelf sets it to null, after which
        /// members fall back to their failure results.
        /// </summary>
        private XmlNode _node;
        /// <summary>
        /// 创建XmlDomNode对象
        /// <param name="xn">XmlNode节点</param>
        /// </summary>
        public XmlDomNode(XmlNode xn)
        {
            // No null check here; a wrapper around null is allowed and its members return their
            // fallbacks.
            _node = xn;
        }
        /// <summary>
        /// 当前XML节点名称
        /// </summary>
        public string Name
        {
            get
            {
                try
                {
                    // If the node is null, the NullReferenceException is caught below and "" is
                    // returned.
                    return _node.Name.Trim();
                }
                catch (Exception ex)
                {
                    Todo.DebugOut("Get XmlDomNode Name Error: " + ex.Message);
                    return "";
                }
            }
        }
        /// <summary>
        /// 当前XML节点的值
        /// </summary>
        public string Value
        {
            get
            {
                try
                {
                    // Elements and documents have a null Value in System.Xml, so Trim throws for
                    // them and the getter returns ""; it only yields text for attribute, text,
                    // CDATA and similar nodes.
                    return _node.Value.Trim();
                }
                catch (Exception ex)
                {
                    Todo.DebugOut("Get XmlDomNode Name Error: " + ex.Message);
                    return "";
                }
            }
            set
            {
                try
                {
                    // Setting Value on an element throws InvalidOperationException in System.Xml;
                    // it is caught and the node is left unchanged.
                    _node.Value = value;
                }
                catch (Exception ex)
                {
                    Todo.DebugOut("Set XmlDomNode Name Error: " + ex.Message);
                }
            }
        }
        /// <summary>
        /// 当前XML节点的父级节点对象
        /// </summary>
        public XmlDomNode ParentNode
        {
            get
            {
                try
                {
                    // A node without a parent (a document or a detached node) gives a wrapper
                    // around null, not null; null comes back only when this wrapper's own node is
                    // null.
                    return new XmlDomNode(_node.ParentNode);
                }
                catch (Exception ex)
                {
                    Todo.DebugOut("Get XmlDomNode ParentNode Error: " + ex.Message);
                    return null;
                }
            }
        }
        /// <summary>
        /// 当前XML节点的所有子节点
        /// </summary>
        public XmlNodeList ChildNodes
        {
            get
            {
                try
                {
                    // This is the node's live list, so later appends or removals on the node show
                    // up in it.
                    return _node.ChildNodes;
                }
                catch (Exception ex)
                {
                    Todo.DebugOut("Get XmlDomNode ChildNodes Error: " + ex.Message);
                    return null;
                }
            }
        }
        /// <summary>
        /// 当前XML节点的子节点的字符串
        /// </summary>
        public string InnerXml
        {
            get
            {
                try
                {
                    return _node.InnerXml;
                }
                catch (Exception ex)
                {
                    Todo.DebugOut("Get XmlDomNode InnerXml Error: " + ex.Message);
                    return "";
                }
            }
            set
            {
                try
                {
                    _node.InnerXml = value;
                }
                catch (Exception ex)
                {
                    Todo.DebugOut("Set XmlDomNode InnerXml Error: " + ex.Message);
                }
            }
        }
        /// <summary>
        /// 当前XML节点的所有字符串
        /// </summary>
        public string OuterXml
        {
            get
            {
                try
                {
                    return _node.OuterXml;
                }
                catch (Exception ex)
                {
                    Todo.DebugOut("Get XmlDomNode OuterXml Error: " + ex.Message);
                    return "";
                }
            }
        }
        /// <summary>
        /// 获取当前DOM节点的指定属性值
        /// </summary>
        /// <param name="attrName">属性名</param>
        /// <returns>指定属性的属性值</returns>
        public string GetAttr(string attrName)
        {
            try
            {
                // A missing attribute makes the indexer return null, and a node without attributes
                // has null Attributes; both throw here and return "", so "" cannot tell a missing
                // attribute from an empty one.
                return _node.Attributes[attrName].Value;
            }
            catch (Exception ex)
            {
                Todo.DebugOut("Get XmlDomNode Attr '" + attrName + "' Error: " + ex.Message);
                return "";
            }
        }
        /// <summary>
        /// 获取当前DOM节点的Value属性值
        /// </summary>
        /// <returns>当前节点Value属性的属性值</returns>
        public string GetValueAttr()
        {
            try
            {
                return _node.Attributes["value"].Value;
            }
            catch (Exception ex)
            {
                Todo.DebugOut("Get XmlDomNode Attr 'value' Error: " + ex.Message);
                return "";
            }
        }
        /// <summary>
        /// 设置当前DOM节点的指定属性值
        /// </summary>
        /// <param name="attrName">属性名</param>
        /// <param name="attrValue">属性值</param>
        /// <returns>设置结果</returns>
        public bool SetAttr(string attrName, string attrValue)
        {
            try
            {
                // The name is trimmed first, so " id " sets "id"; a null name throws at Trim and
                // returns false.
                attrName = attrName.Trim();
                if (attrName == "")
                {
                    return false;
                }
                else
                {
                    ((XmlElement)_node).SetAttribute(attrName, attrValue);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Todo.DebugOut("Set XmlDomNode Attr '" + attrName + "' Error: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// 设置当前DOM节点的Value属性值
        /// </summary>
        /// <param name="attrValue">属性值</param>
        /// <returns>设置结果</returns>
        public bool SetValueAttr(string attrValue)
        {
            try
            {
                ((XmlElement)_node).SetAttribute("value", attrValue);
                return true;
            }
            catch (Exception ex)
            {
                Todo.DebugOut("Set XmlDomNode Attr 'value' to '" + attrValue + "' Error: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// 获取当前DOM节点的属性构成的Name-Value集合
        /// </summary>
        public NameValueCollection GetAttrs()
        {
            try
            {
                // No attributes gives null rather than an empty collection, so callers must test
                // for null before iterating.
                if (_node == null || _node.Attributes == null || _node.Attributes.Count <= 0)
                {
                    return null;
                }
                NameValueCollection nvc = new NameValueCollection();
                foreach (XmlAttribute xa in _node.Attributes)
                {
                    // Attribute names are unique on an element, so each name gets exactly one
                    // value.
                    nvc.Add(xa.Name, xa.Value);
                }
                return nvc;
            }
            catch (Exception ex)
            {
                Todo.DebugOut("Get XmlDomNode Attrs Dictionary Error: " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// 将Name-Value集合对存储至当前DOM节点内
        /// </summary>
        /// <param name="attrDic">欲存储的Name-Value集合对</param>
        /// <returns>存储结果</returns>
        public bool SetAttrs(NameValueCollection attrDic)
        {
            try
            {
                if (_node == null || attrDic == null || attrDic.Count <= 0)
                {
                    return false;
                }
                // Attributes are written one at a time, so a failure part way (a non-element node,
                // or a null key) returns false with the earlier attributes already set.
                XmlElement xmlEle = (XmlElement)_node;
                foreach (string key in attrDic.Keys)
                {
                    // A key added more than once to the collection reads back comma-joined, e.g.
                    // Add("a","1") and Add("a","2") set a="1,2".
                    xmlEle.SetAttribute(key, attrDic[key]);
                }
                return true;
            }
            catch (Exception ex)
            {
                Todo.DebugOut("Get XmlDomNode Attrs Dictionary Error: " + ex.Message);
                return false;
            }

        }
        /// <summary>
        /// 以此DOM节点为父节点，收集符合nodeName和attrName条件的子节点，以keyAttrName和valueAttrName属性Value构成集合返回
        /// </summary>
        /// <param name="nodeName">子节点名称，如果为空就返回所有子节点</param>
        /// <param name="keyAttrName">子节点属性名作为集合独特限制key名称列表，全部小写，以','隔开</param>
        /// <param name="valueAttrName">子节点属性名作为集合独特限制value名称列表，全部小写，以','隔开</param>
        /// <returns>以keyAttrName和valueAttrName子节点属性值构成的集合</returns>
        public NameValueCollection ReadCollection(string nodeName, string keyAttrName, string valueAttrName)
        {
            //hashtable的信息，暂时只提供string类型的
            try
            {
                if (_node == null)
                    return null;
                XmlNodeList xnList = null;
                // An empty name takes every child node, including text and comment nodes; any
                // other name is treated as an XPath relative to this node.
                if (nodeName == "")
                    xnList = _node.ChildNodes;
                else
                    xnList = _node.SelectNodes(nodeName);
                // No matching nodes gives null; matching nodes that all have empty keys give an
                // empty collection instead.
                if (xnList == null || xnList.Count < 1)
                    return null;
                string key;
                string value;
                NameValueCollection hst = new NameValueCollection();
                foreach (XmlNode xn in xnList)
                {
                    key = XmlDom.GetAttr(keyAttrName, xn);
                    // Nodes whose key attribute reads as "" are skipped; a repeated key is
                    // appended, so reading it later gives the values joined by commas.
                    if (key != "")
                    {
                        value = XmlDom.GetAttr(valueAttrName, xn);
                        hst.Add(key, value);
                    }
                }
                return hst;
            }
            catch (Exception ex)
            {
                Todo.DebugOut("XmlDomNode.ReadCollection(); Error: " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// 检查创建由nodeName和keyAttrName条件确定的DOM树节点，并将key-value集合属性写入
        /// </summary>
        /// <param name="nodeName">节点名称，如果为空则只用属性名与属性值进行查询</param>
        /// <param name="keyAttrName">节点属性名，作为key集合集合key</param>
        /// <param name="valueAttrName">节点属性名，作为value集合</param>
        /// <param name="col">key-value集合</param>
        /// <returns>集合写入结果</returns>
        public bool WriteCollection(string nodeName, string keyAttrName, string valueAttrName, NameValueCollection col)
        {
            //hashtable的信息，暂时只提供string类型的
            try
            {
                if (_node == null)
                    return false;
                string key;
                string value;
                int itor;
                XmlNode xn;
                XmlElement newNode;
                // Entries are walked by index, so a key with several values is written once with
                // the values comma-joined from col[itor]; a null col throws and returns false.
                for (itor = 0; itor < col.Count; itor++)
                {
                    key = col.Keys[itor];
                    value = col[itor];
                    xn = null;
                    // The key goes through ToXPathLiteral so that quotes inside a key keep the
                    // predicate well formed. The node name (any element when empty) and the
                    // attribute name are put into the query as they are, so they must be valid XPath names.
                    xn = _node.SelectSingleNode((nodeName == "" ? "*" : nodeName) + "[@" + keyAttrName + "=" + ToXPathLiteral(key) + "]");
                    // A missing element can only be created when a name is given, because
                    // CreateElement needs one; with an empty nodeName, keys that match nothing get
                    // no new element.
                    if (xn == null && nodeName != "")
                    {
                        try
                        {
                            newNode = _node.OwnerDocument.CreateElement(nodeName);
                            _node.AppendChild(newNode);
                            newNode.SetAttribute(keyAttrName, key);
                            newNode.SetAttribute(valueAttrName, value);
                            // The new element already has both attributes, so the update below is
                            // skipped for it.
                            continue;
                        }
                        catch (Exception ex)
                        {
                            Todo.DebugOut("XmlDomNode.WriteCollection();  Create XmlNode Error: " + ex.Message);
                            // A failed creation only skips that entry; the method still returns
                            // true at the end.
                            continue;
                        }
                    }
                    // Only the first element that matches the key is updated, since
                    // SelectSingleNode returns one node.
                    XmlDom.SetAttr(valueAttrName, value, xn);
                }
                return true;
            }
            catch (Exception ex)
            {
                Todo.DebugOut("XmlDomNode.WriteCollection();  Error: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// 以此DOM节点为父节点，收集符合nodeName和attrName条件的首级子节点，collNameList里的属性名作对应DOM列名称读取至Table并返回
        /// </summary>
        /// <param name="nodeName">子节点名称，如果为空就以第一级所有子节点</param>
        /// <param name="colNameList">子节点属性名对应Table的列名列表，全部小写，以','隔开</param>
        /// <returns>以该DOM节点inner内部子节点属性值构成的Table</returns>
        public DataTable ReadTable(string nodeName, string colNameList)
        {
            //仅读取/写入第一级子节点，以节点属性为列名
            try
            {
                if (_node == null)
                    return null;
                XmlNodeList xnList = null;
                if (nodeName == "")
                    xnList = _node.ChildNodes;
                else
                    xnList = _node.SelectNodes(nodeName);
                if (xnList == null || xnList.Count <= 0)
                    return null;
                // Empty entries are dropped, so "a,,b" gives columns a and b; spaces are kept, so
                // "a, b" gives a column named " b".
                string[] colNames = colNameList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (colNames == null || colNames.Length <= 0)
                    return null;
                DataTable tbl = new DataTable();
                foreach (string colName in colNames)
                    Todo.AddDataCol(colName, tbl);
                DataRow row;
                // Every selected node becomes a row, so an empty nodeName also adds rows for text
                // or comment children.
                foreach (XmlNode xn in xnList)
                {
                    row = tbl.NewRow();
                    foreach (string colName in colNames)
                        row[colName] = XmlDom.GetAttr(colName, xn);
                    tbl.Rows.Add(row);
                }
                return tbl;
            }
            catch (Exception ex)
            {
                Todo.DebugOut("XmlDomNode.ReadTable();  Error: " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// 将Table写入DOM节点，查找元素的方式为nodeName+keyAttr组合，然后属性(属性名为列名map)执行Value写入
        /// </summary>
        /// <param name="nodeName">节点名称</param>
        /// <param name="keyAttr">锁定节点的属性名，相当于Table的ID列</param>
        /// <param name="colNameList">(属性名,列名)映射列表</param>
        /// <param name="dt">源datatable</param>
        /// <returns>写入是否成功</returns>
        public bool WriteTable(string nodeName, string keyAttr, string colNameList, DataTable dt)
        {
            //仅读取/写入第一级子节点，以节点属性为列名
            try
            {
                if (_node == null)
                    return false;
                // The same list names both the table columns read and the attributes written.
                string[] colNames = colNameList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (colNames == null || colNames.Length <= 0)
                    return false;
                string keyVal;
                XmlNode xn;
                string value;
                foreach (DataRow dr in dt.Rows)
                {
                    // keyAttr is used both as the column read from the row and as the attribute
                    // matched in the XML.
                    keyVal = Todo.Get(keyAttr, dr);
                    // nodeName must not be empty here: there is no "*" fallback as in
                    // WriteCollection, so an empty name makes the query invalid, the exception is
                    // caught, and false is returned after any earlier rows were already written.
                    xn = _node.SelectSingleNode(nodeName + "[@" + keyAttr + "=" + ToXPathLiteral(keyVal) + "]");
                    // Only existing elements are updated; rows with no matching element are
                    // skipped and no element is created.
                    if (xn != null)
                    {
                        foreach (string colName in colNames)
                        {
                            value = Todo.Get(colName, dr);
                            XmlDom.SetAttr(colName, value, xn);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Todo.DebugOut("XmlDomNode.WriteTable();  Error: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// 将字符串转换为XPath字符串字面量
        /// </summary>
        public static string ToXPathLiteral(string s)
        {
            // XPath 1.0 string literals have no escape character, so the quote style is picked to
            // fit the text; null is treated as empty and gives ''.
            if (s == null)
                return "''";
            // No single quote inside: "ab" becomes 'ab'.
            if (!s.Contains("'"))
                return "'" + s + "'";
            // Single but no double quotes: it's becomes "it's".
            if (!s.Contains("\""))
                return "\"" + s + "\"";
            // Both kinds of quote: each ' closes the current literal, adds "'" and opens a new
            // one, so a'b"c becomes concat('a',"'",'b"c').
            return "concat('" + s.Replace("'", "',\"'\",'") + "')";
        }
        /// <summary>
        /// 将DOM节点的第一个子节点读取为string类型并返回
        /// </summary>
        /// <returns>节点的第一个子节点对应的string字符串</returns>
        public string GetFirstCData()
        {

            //仅读取/写入DataRows[0] = cdata节点对应的内容作为String
            try
            {
                // Indexing an empty child list returns null rather than throwing, so a node with
                // no children gives "".
                if (_node == null || _node.ChildNodes[0] == null)
                    return "";
                // Only a first child that is CDATA counts; a leading text or whitespace node makes
                // the method return "" even if a CDATA section follows.
                XmlCDataSection cds = _node.ChildNodes[0] as XmlCDataSection;
                if (cds == null)
                    return "";
                return cds.Data;
            }
            catch (Exception ex)
            {
                Todo.DebugOut("XmlDomNode GetFirstCData Error: " + ex.Message);
                return "";
            }
        }
        /// <summary>
        /// 将string写入DOM xnd节点第一个节点
        /// </summary>
        /// <param name="cont">欲写入的string</param>
        /// <returns>写入结果</returns>
        public bool SetFirstCData(string cont)
        {
            //仅读取/写入DataRows[0] = cdata节点对应的内容作为String
            try
            {
                if (_node == null || _node.ChildNodes == null)
                    return false;
                XmlCDataSection cds = null;
                // With no children a new CDATA section is appended; otherwise the first child must
                // already be CDATA and its text is replaced.
                if (_node.ChildNodes[0] == null)
                {
                    // A document node has no OwnerDocument, so this throws for it and the method
                    // returns false.
                    cds = _node.OwnerDocument.CreateCDataSection(cont);
                    _node.AppendChild(cds);

                }
                else
                {
                    cds = _node.ChildNodes[0] as XmlCDataSection;
                    if (cds == null)
                        return false;
                    cds.Data = cont;
                }
                return true;
            }
            catch (Exception ex)
            {
                Todo.DebugOut("XmlDomNode SetFirstCData Error: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// 获取节点路径下的XmlDomNode,如果没有就返回null
        /// </summary>
        ///<param name="path">指定路径</param>
        ///<returns>指定路径的 XmlDomNode，如果没有就返回null</returns>
        public XmlDomNode GetNode(string path)
        {
            XmlNode tempNode = null;
            try
            {
                // The path is an XPath relative to this node; an invalid path or a null node is
                // caught and gives the same null as no match.
                tempNode = _node.SelectSingleNode(path);
            }
            catch (Exception e)
            {
                Todo.DebugOut("[XmlDomNode.SureGetNode] 获取指定节点'" + path + "'出现异常：" + e.Message);
            }
            if (tempNode == null)
            {
                return null;
            }
            else
            {
                return new XmlDomNode(tempNode);
            }
        }
        /// <summary>
        /// 指定节点下以指定名称获取子节点，如果指定节点不存在就创建新节点
        /// </summary>
        /// <param name="nodeName">指定节点名称</param>
        /// <returns>指定节点名称的节点对象</returns>
        public XmlDomNode GetNodeSure(string nodeName)
        {
            XmlNode nd = null;
            try
            {
                // nodeName serves both as an XPath query and as a new element name, so it must be
                // a plain name: "a/b" can match an existing node, but if none exists
                // CreateElement("a/b") throws and null is returned.
                nd = _node.SelectSingleNode(nodeName);
                if (nd == null)
                {
                    // Only one level is created, as the last child of this node.
                    XmlElement ele = _node.OwnerDocument.CreateElement(nodeName);
                    _node.AppendChild(ele);
                    nd = ele;
                }
            }
            catch (Exception e)
            {
                Todo.DebugOut("[XmlDomNode.SureGetNode] 获取指定/创建节点'" + nodeName + "'出现异常：" + e.Message);
                return null;
            }
            if (nd == null)
            {
                return null;
            }
            else
            {
                return new XmlDomNode(nd);
            }
        }
        /// <summary>
        /// 获取节点路径下的集合
        /// </summary>
        /// <param name="path">节点路径</param>
        /// <returns>节点路径下的XmlNodeList,如果没有返回null</returns>
        public XmlNodeList GetNodes(string path)
        {
            try
            {
                // A query that matches nothing gives an empty list; null comes back only when an
                // exception is caught, such as an invalid XPath.
                return _node.SelectNodes(path);
            }
            catch (Exception e)
            {
                Todo.DebugOut("DOM Select Many Error: " + e.Message);
                return null;
            }
        }
        /// <summary>
        /// 将一个DOM节点追加为自身子节点
        /// </summary>
        /// <param name="childNode">预备追加的子节点</param>
        /// <returns>追加是否成功</returns>
        public bool AppendChild(XmlDomNode childNode)
        {
            try
            {
                if (_node == null || childNode == null || childNode._node == null)
                    return false;
                else
                {
                    // Both wrappers then share the same node; a node that already has a parent is
                    // moved rather than copied, and a node from another document throws and
                    // returns false.
                    _node.AppendChild(childNode._node);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Todo.DebugOut("AppendChild  Error: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// 将自身从父节点删除
        /// </summary>
        /// <returns>是否成功删除该节点</returns>
        public bool RemoveSelf()
        {
            try
            {
                // The node is removed before the field is cleared, so if it has no parent the
                // exception leaves this wrapper holding its node.
                _node.ParentNode.RemoveChild(_node);
                _node = null;
                return true;
            }
            catch (Exception ex)
            {
                Todo.DebugOut("Remove Self Error: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// 可以直接将XmlDomNode转换有XmlNode
        /// </summary>
        /// <param name="xdn">XmlDomNode节点对象</param>
        /// <returns>XmlNode节点对象</returns>
        public static implicit operator XmlNode(XmlDomNode xdn)
        {
            try
            {
                // The returned node is the wrapped one itself, so changes made through it show in
                // this wrapper; a null wrapper throws here and converts to null.
                return xdn._node;
            }
            catch (Exception ex)
            {
                Todo.DebugOut("XmlDomNode convert to XmlNode Error: " + ex.Message);
                return null;
            }
        }

    }
}
