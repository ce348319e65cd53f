using System;
using System.Web;
using System.Xml;

namespace ElviBex
{
    /// <summary>
    /// 封装的 XmlDom 对象
    /// </summary>
    public class XmlDom : GenericBaseClass
    {
        //构造函数与变量
        private XmlDocument _Doc = null;
        /// <summary>
        /// Hands out the same XmlDocument the wrapper edits, so changes made through it are written
        /// by Save and SaveAs.
        /// </summary>
        public XmlDocument Document { get { return _Doc; } }
        /// <summary>
        /// Holds the path of the last successful Load, and Save writes back to it; a failed Load
        /// leaves the previous path in place.
        /// </summary>
        private string FilePath = "";
        public XmlDom()
        {
            _Doc = new XmlDocument();
        }
        public XmlDom(string path)
        {
            _Doc = new XmlDocument();
            // A failed load does not stop construction; the object is built with _isReady false,
            // and callers have to check that the load worked.
            Load(path);
        }

        /// <summary>
        /// 读取文件，创建 DOM 对象模型
        /// </summary>
        /// <param name="path"></param>
        public XmlDocument Load(string path)
        {
            try
            {
                _Doc.Load(path);
                FilePath = path;
                _isReady = true;
            }
            catch (Exception ex)
            {
                _isReady = false;
                Todo.DebugOut("Load Xml Doc Error: " + ex.Message);
            }
            return _Doc;
        }

        /// <summary>
        /// 读取 dom 文本 ，创建 dom 对象模型
        /// </summary>
        /// <param name="xmlText"></param>
        public XmlDocument LoadXml(string xmlText)
        {
            try
            {
                _Doc.LoadXml(xmlText);
                // Clears the path so that a later Save does not write this text over the last file
                // loaded from disk; SaveAs still works.
                FilePath = "";
                _isReady = true;
            }
            catch (Exception ex)
            {
                _isReady = false;
                Todo.DebugOut("LoadXml Error: " + ex.Message);
            }
            return _Doc;
        }

        /// <summary>
        /// 把 Document 的内容保存到文件
        /// </summary>
        public bool Save()
        {
            try
            {
                //经验：必须先改为非只读，才有权限保存
                FileDo.SetReadOnly(FilePath, false);
                _Doc.Save(FilePath);
                return true;
            }
            catch (Exception ex)
            {
                Todo.DebugOut("Save Xml Doc Error: " + ex.Message);
                return false;
            }
        }
        public bool SaveAs(string path)
        {
            try
            {
                // Writes to the given path without changing FilePath, so a later Save still goes
                // to the loaded file.
                _Doc.Save(path);
                return true;
            }
            catch (Exception ex)
            {
                Todo.DebugOut("SaveAs Xml Doc Error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 取文档的根元素
        /// </summary>
        public XmlDomNode RootNode
        {
            get
            {
                if (!_isReady)
                {
                    return null;
                }
                try
                {
                    // A new wrapper is built on each read, so two reads give two different
                    // XmlDomNode objects around the same element.
                    return new XmlDomNode(_Doc.DocumentElement);
                }
                catch (Exception ex)
                {
                    Todo.DebugOut("get Doc.DocumentElement Error: " + ex.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// 创建结点
        /// </summary>
        /// <param name="name"></param>
        public XmlDomNode CreateNode(string name)
        {
            if (!_isReady)
            {
                return null;
            }
            try
            {
                // The element belongs to this document but is not attached anywhere; the caller
                // has to insert it before it shows up in saved output.
                XmlElement xe = _Doc.CreateElement(name);
                return new XmlDomNode(xe);
            }
            catch (Exception ex)
            {
                Todo.DebugOut("Create Node '" + name + "' Error: " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// 创建结点到末尾
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parentNode"></param>
        public XmlDomNode CreateNode(string name, XmlNode parentNode)
        {
            if (!_isReady)
            {
                return null;
            }
            try
            {
                XmlElement xe = _Doc.CreateElement(name);
                // parentNode has to belong to this document; a node from another document, or a
                // null parent, throws, and the call returns null with the new element left
                // unattached.
                parentNode.AppendChild(xe);
                return new XmlDomNode(xe);
            }
            catch (Exception ex)
            {
                Todo.DebugOut("Create Node '" + name + "' in parentNode Error: " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// 创建结点到指定位置（如果超出范围则到末尾）
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parentNode"></param>
        /// <param name="index"></param>
        public XmlDomNode CreateNode(string name, XmlNode parentNode, int index)
        {
            if (!_isReady)
            {
                return null;
            }
            try
            {
                XmlElement de = _Doc.CreateElement(name);
                XmlNode node = de;
                // The count covers every child node, including text and comment nodes, so index
                // counts those too and not only elements.
                int count = parentNode.ChildNodes.Count;//原来的个数
                // With three children, index 1 inserts before the second child and the new node
                // becomes child 1, while index 3, 7 or -1 all append it as the last child.
                if (index < 0 || index >= count)//超出范围
                {
                    parentNode.AppendChild(node);
                }
                else
                {
                    parentNode.InsertBefore(node, parentNode.ChildNodes[index]);
                }
                return new XmlDomNode(node);
            }
            catch (Exception ex)
            {
                Todo.DebugOut("Create Node '" + name + "' in parentNode[" + index + "] Error: " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// 在根元素下面创建一个元素，添加到末尾
        /// </summary>
        /// <param name="name"></param>
        public XmlDomNode CreateNodeInRoot(string name)
        {
            if (!_isReady)
            {
                return null;
            }
            try
            {
                XmlElement xe = _Doc.CreateElement(name);
                // A document with no root element throws here, and the call returns null.
                _Doc.DocumentElement.AppendChild(xe);
                return new XmlDomNode(xe);
            }
            catch (Exception ex)
            {
                Todo.DebugOut("Create Node '" + name + "' In Root Error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 取单结点
        /// </summary>
        /// <param name="path"></param>
        public XmlDomNode GetNode(string path)
        {
            if (!_isReady)
            {
                return null;
            }
            XmlNode xn=null;
            try
            {
                // An invalid XPath is logged and treated the same as a path with no match, so a
                // null result can mean either case.
                xn=_Doc.SelectSingleNode(path);
            }
            catch(Exception ex)
            {
                Todo.DebugOut("DOM Select One Error: "+ex.Message);
            }
            if(xn==null)
            {
                return null;
            }
            return new XmlDomNode(xn);
        }
        /// <summary>
        /// 取多结点
        /// </summary>
        /// <param name="path"></param>
        public XmlNodeList GetNodes(string path)
        {
            XmlNodeList nodeList=null;
            if(!_isReady)
            {
                return nodeList;
            }
            try
            {
                // Returns null when the document is not ready or the XPath is invalid, and an
                // empty list when nothing matches, so callers have to check for null before
                // looping.
                nodeList=_Doc.SelectNodes(path);
            }
            catch(Exception ex)
            {
                Todo.DebugOut("DOM Select Many Error: "+ex.Message);
            }
            return nodeList;
        }
        /// <summary>
        /// 取 XmlNode 名称
        /// </summary>
        /// <param name="xn"></param>
        /// <returns></returns>
        public static string GetName(XmlNode xn)
        {
            try
            {
                return xn.Name.Trim();
            }
            catch (Exception ex)
            {
                Todo.DebugOut("Get XmlNode Name Error: " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// 取 XmlNode 值
        /// </summary>
        /// <param name="xn"></param>
        /// <returns></returns>
        public static string GetValue(XmlNode xn)
        {
            try
            {
                // An element's Value is null, so for an element node Trim throws and the result is
                // "", with a log entry; text, attribute and similar nodes return their trimmed
                // text.
                return xn.Value.Trim();
            }
            catch (Exception ex)
            {
                Todo.DebugOut("Get XmlNode Value Error: " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// 设置 XmlNode 值
        /// </summary>
        /// <param name="value"></param>
        /// <param name="xn"></param>
        /// <returns></returns>
        public static bool SetValue(string value, XmlNode xn)
        {
            try
            {
                // Element nodes do not accept Value, so the assignment throws and the result is
                // false; to change an element's text, set its child text node instead.
                xn.Value = value;
                return true;
            }
            catch (Exception ex)
            {
                Todo.DebugOut("Set XmlNode Value Error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 取 XmlNode 属性
        /// </summary>
        /// <param name="name"></param>
        /// <param name="xn"></param>
        public static string GetAttr(string name, XmlNode xn)
        {
            try
            {
                // A missing attribute, or a node with no attribute collection, makes the indexer
                // give null, and the call logs and returns "". Unlike GetValue, the text found is
                // returned untrimmed.
                return xn.Attributes[name].Value;
            }
            catch (Exception ex)
            {
                Todo.DebugOut("Get XmlNode Attr '" + name + "' Error: " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// 设置 XmlNode 属性
        /// </summary>
        /// <param name="attrName"></param>
        /// <param name="attrValue"></param>
        /// <param name="xn"></param>
        public static bool SetAttr(string attrName, string attrValue, XmlNode xn)
        {
            try
            {
                // The name is trimmed and checked for empty before use; a node that is not an
                // element fails the cast and returns false, and an existing attribute with that
                // name is overwritten.
                attrName = attrName.Trim();
                if(attrName == "")
                {
                    return false;
                }
                ((XmlElement)xn).SetAttribute(attrName, attrValue);
                return true;
            }
            catch (Exception ex)
            {
                Todo.DebugOut("Set XmlNode Attr '"+attrName+"' = '"+attrValue+"' Error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 移除 XmlNode
        /// </summary>
        /// <returns></returns>
        public static bool Remove(XmlNode xn)
        {
            bool result = false;
            // This check runs outside the try, so xn must not be null. Attribute nodes and nodes
            // not yet attached have no ParentNode, so for them the call returns false and removes
            // nothing.
            if (xn.ParentNode == null)
            {
                return result;
            }
            try
            {
                xn.ParentNode.RemoveChild(xn);
                result = true;
            }
            catch (Exception ex)
            {
                Todo.DebugOut("Remove Self Error: " + ex.Message);
                return false;
            }
            return result;
        }
    }
}
