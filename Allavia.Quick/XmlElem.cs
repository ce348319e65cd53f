using System;
using System.Data;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;

namespace Allavia.Quick {
	public class XmlElem {
		/// <summary>
		/// May be null, either because the constructor was given null or after RemoveSelf; members
		/// that touch it then end up in their catch blocks.
		/// </summary>
		XmlNode _node = null;

		#region 构造函数
		public XmlElem(XmlNode xn) {
			_node = xn;
		}
		#endregion

		#region 属性
		/// <summary>
		/// 返回 元素的名称
		/// </summary>
		public string Name {
			get {
				try {
					return _node.Name;
				} catch (Exception exp) {
					Todo.DebugOut("Get XmlElem Name Error: " + exp.Message);
					return null;
				}
			}
		}

		/// <summary>
		/// 获取或设置  元素的值
		/// </summary>
		public string Value {
			get {
				try {
					return _node.Value;
				} catch (Exception exp) {
					Todo.DebugOut("Get XmlElem Name Error: " + exp.Message);
					return null;
				}
			}
			set {
				try {
					_node.Value = value;
				} catch (Exception exp) {
					Todo.DebugOut("Set XmlElem Name Error: " + exp.Message);
				}
			}
		}

		/// <summary>
		/// 返回当前元素的父级元素
		/// </summary>
		public XmlElem ParentNode {
			get {
				try {
					return new XmlElem(_node.ParentNode);
				} catch (Exception exp) {
					Todo.DebugOut("Get XmlElem ParentNode Error: " + exp.Message);
					return null;
				}
			}
		}

		/// <summary>
		/// 返回当前元素的子级元素列表
		/// </summary>
		public XmlNodeList ChildNodes {
			get {
				try {
					return _node.ChildNodes;
				} catch (Exception exp) {
					Todo.DebugOut("Get XmlElem ChildNodes Error: " + exp.Message);
					return null;
				}
			}
		}

		public string InnerXml {
			get {
				try {
					return _node.InnerXml;
				} catch (Exception exp) {
					Todo.DebugOut("Get XmlElem InnerXml Error: " + exp.Message);
					return null;
				}
			}
			set {
				try {
					_node.InnerXml = value;
				} catch (Exception exp) {
					Todo.DebugOut("Set XmlElem InnerXml Error: " + exp.Message);
				}
			}
		}

		public string OuterXml {
			get {
				try {
					return _node.OuterXml;
				} catch (Exception exp) {
					Todo.DebugOut("Get XmlElem OuterXml Error: " + exp.Message);
					// Unlike the other getters, this falls back to "" rather than null.
					return "";
				}
			}
		}

		#endregion

		#region 属性相关的函数
		/// <summary>
		/// 返回指定元素的属性值； 若不存在，则设置之；
		/// </summary>
		/// <param name="attrName">属性名称</param>
		/// <returns>属性值</returns>
		public string this[string attrName] {
			get {
				try {
					// A missing attribute makes the attribute lookup return null, so reading its
					// Value throws; the catch turns that into a null result. Non-element nodes
					// behave the same because they have no attribute collection.
					return _node.Attributes[attrName].Value;
				} catch (Exception exp) {
					Todo.DebugOut("Get XmlElem Attr '" + attrName + "' Error: " + exp.Message);
					return null;
				}
			}
			set {
				try {
					// A null name throws here and is only logged. Non-element nodes fail at the
					// XmlElement cast and are likewise only logged.
					attrName = attrName.Trim();
					if (attrName == "")
						return;
					((XmlElement)_node).SetAttribute(attrName, value);
				} catch (Exception exp) {
					Todo.DebugOut("Set XmlElem Attr '" + attrName + "' Error: " + exp.Message);
				}

			}
		}

		/// <summary>
		/// 设置指定属性值到当前节点；  若不存在，也会设置
		/// </summary>
		/// <param name="attrName">属性名称</param>
		/// <param name="attrValue">属性值</param>
		/// <returns>是否成功</returns>
		public bool SetAttr(string attrName, string attrValue) {
			try {
				// Unlike the indexer setter, this reports rejected null or blank names, and failed
				// casts, as false.
				if (attrName == null) return false;
				attrName = attrName.Trim();
				if (attrName == "") return false;
				((XmlElement)_node).SetAttribute(attrName, attrValue);
				return true;
			} catch (Exception exp) {
				Todo.DebugOut("Set XmlElem Attr '" + attrName + "' Error: " + exp.Message);
				return false;
			}
		}

		/// <summary>
		/// 获取或设置属性 value 的值；
		/// </summary>
		public string ValueAttr {
			get {
				try {
					// A missing "value" attribute gives "", not the null that the indexer gives.
					return _node.Attributes["value"].Value;
				} catch (Exception exp) {
					Todo.DebugOut("Get XmlElem Attr 'value' Error: " + exp.Message);
					return "";
				}
			}
			set {
				try {
					((XmlElement)_node).SetAttribute("value", value);
				} catch (Exception exp) {
					Todo.DebugOut("Set XmlElem Attr 'value' to '" + value + "' Error: " + exp.Message);
				}
			}
		}

		/// <summary>
		/// 获取和设置当前节点的所有属性组成的键值对
		/// </summary>
		public NameValueCollection AttrsDic {
			get {
				try {
					// No attributes yields null, not an empty collection, so callers must check
					// for null.
					if (_node == null
						|| _node.Attributes == null
						|| _node.Attributes.Count < 1) {
						return null;
					}
					NameValueCollection dic = new NameValueCollection();
					XmlAttribute attr;
					foreach (XmlNode item in _node.Attributes) {
						attr = (XmlAttribute)item;
						dic.Add(attr.Name, attr.Value);
					}
					return dic;
				} catch (Exception exp) {
					Todo.DebugOut("Get XmlElem Attrs Dictionary Error: " + exp.Message);
					return null;
				}
			}
			set {
				try {
					if (_node == null || value == null || value.Count < 1) return;
					XmlElement xe = (XmlElement)_node;
					// Only adds or overwrites; attributes already on the element but absent from
					// the collection are kept. A key holding several values is written as the
					// collection's comma-joined string.
					foreach (string key in value.Keys) {
						xe.SetAttribute(key, value[key]);
					}
				} catch (Exception exp) {
					Todo.DebugOut("Get XmlElem Attrs Dictionary Error: " + exp.Message);
				}

			}
		}
		#endregion

		#region CDATA 节点
		public string FirstCData {
			get {
				try {
					// Only the first child is examined; the child-list indexer gives null when
					// there are no children. A leading text or whitespace node makes the result
					// "".
					if (_node == null || _node.ChildNodes[0] == null) return "";
					XmlCDataSection cdata = _node.ChildNodes[0] as XmlCDataSection;
					if (cdata == null) return "";
					return cdata.Data;
				} catch (Exception exp) {
					Todo.DebugOut("XmlElem GetFirstCData Error: " + exp.Message);
					return "";
				}
			}
			set {
				try {
					if (_node == null || _node.ChildNodes == null) return;
					XmlCDataSection cdata = null;
					// A new CDATA section is created only when the element has no children. If the
					// first child is not CDATA, nothing changes and no error is logged.
					if (_node.ChildNodes[0] == null) {
						cdata = _node.OwnerDocument.CreateCDataSection(value);
						_node.AppendChild(cdata);
						return;
					}
					cdata = _node.ChildNodes[0] as XmlCDataSection;
					if (cdata == null) return;
					cdata.Data = value;
				} catch (Exception exp) {
					Todo.DebugOut("XmlElem SetFirstCData Error: " + exp.Message);
				}
			}
		}

		public bool SetFirstCData(string value) {
			try {
				if (_node == null || _node.ChildNodes == null) return false;
				XmlCDataSection cdata = null;
				if (_node.ChildNodes[0] == null) {
					cdata = _node.OwnerDocument.CreateCDataSection(value);
					_node.AppendChild(cdata);
					return true;
				}
				cdata = _node.ChildNodes[0] as XmlCDataSection;
				if (cdata == null) return false;
				cdata.Data = value;
				return true;
			} catch (Exception exp) {
				Todo.DebugOut("XmlElem SetFirstCData Error: " + exp.Message);
				return false;
			}
		}
		#endregion

		public NameValueCollection ReadChildNodesCol(string nodeName, string keyAttrName, string valueAttrName) {
			try {
				if (_node == null) return null;
				XmlNodeList nodeList = null;
				string name, value;
				// An empty nodeName takes every child, including non-element nodes. Items whose
				// key attribute reads as "" are skipped, and repeated keys are combined by
				// NameValueCollection.Add.
				if (nodeName == "") nodeList = _node.ChildNodes;
				else nodeList = _node.SelectNodes(nodeName);
				if (nodeList == null || nodeList.Count < 1) return null;
				NameValueCollection cfg = new NameValueCollection();
				foreach (XmlNode item in nodeList) {
					name = XmlDo.GetAttr(keyAttrName, item);
					if (name != "") {
						value = XmlDo.GetAttr(valueAttrName, item);
						cfg.Add(name, value);
					}
				}
				return cfg;
			} catch (Exception exp) {
				Todo.DebugOut("XmlElem.ReadCollection(); Error: " + exp.Message);
				return null;
			}
		}

		public bool WriteChildNodesCol(string nodeName, string keyAttrName, string valueAttrName, NameValueCollection col) {
			try {
				if (_node == null) return false;
				string key, value;
				// Keys and values are read by index, so a key with several values arrives as one
				// comma-joined string. A null col throws, which is caught and reported as false.
				for (int i = 0; i < col.Count; i++) {
					key = col.Keys[i];
					value = col[i];
					// An empty nodeName becomes "*". For example, nodeName "item", keyAttrName
					// "id" and key k give item[@id=L], where L is the literal from ToXPathLiteral.
					// Only the key is escaped, not the names.
					XmlNode node = _node.SelectSingleNode((nodeName == "" ? "*" : nodeName) + "[@" + keyAttrName + "=" + ElviBex.XmlDomNode.ToXPathLiteral(key) + "]");
					// A missing element is created, with both attributes set, only when a concrete
					// nodeName was given. A failure while creating it is logged and the loop moves
					// on to the next key.
					if (node == null && nodeName != "") {
						try {
							XmlElement ele = _node.OwnerDocument.CreateElement(nodeName);
							_node.AppendChild(ele);
							ele.SetAttribute(keyAttrName, key);
							ele.SetAttribute(valueAttrName, value);
						} catch (Exception exp) {
							Todo.DebugOut("XmlElem.WriteCollection();  Create XmlNode Error: " + exp.Message);
						}
						continue;
					}
					XmlDo.SetAttr(valueAttrName, value, node);
				}
				return true;
			} catch (Exception exp) {
				Todo.DebugOut("XmlElem.WriteCollection();  Error: " + exp.Message);
				return false;
			}
		}

		public DataTable ReadChildNodesTable(string nodeName, string colNameList) {
			try {
				if (_node == null) return null;
				XmlNodeList nodeList = null;
				if (nodeName == "") nodeList = _node.ChildNodes;
				else nodeList = _node.SelectNodes(nodeName);
				if (nodeList == null || nodeList.Count < 1) return null;
				// Empty entries are dropped and spaces are kept, so "id,,name" gives columns id
				// and name, while "id, name" gives "id" and " name".
				string[] cols = colNameList.Split(new char[] { ',' },
					StringSplitOptions.RemoveEmptyEntries);
				if (cols == null || cols.Length < 1) return null;
				DataTable dt = new DataTable();
				foreach (string name in cols) {
					DataDo.AddDataCol(dt, name);
				}
				DataRow row;
				foreach (XmlNode node in nodeList) {
					row = dt.NewRow();
					foreach (string name in cols) {
						// Every matched node becomes one row, with one cell per listed column
						// taken from the attribute of the same name.
						row[name] = XmlDo.GetAttr(name, node);
					}
					dt.Rows.Add(row);
				}
				return dt;
			} catch (Exception exp) {
				Todo.DebugOut("XmlElem.ReadTable();  Error: " + exp.Message);
				return null;
			}
		}

		public bool WriteChildNodesTable(string nodeName, string keyAttr, string colNameList, DataTable dt) {
			try {
				if (_node == null) return false;
				string[] cols = colNameList.Split(new char[] { ',' },
					StringSplitOptions.RemoveEmptyEntries);
				if (cols == null || cols.Length < 1) return false;
				string key, value;
				XmlNode node;
				// Existing nodes are only updated; a row whose key matches no node is skipped
				// without creating one. The method still returns true even when no row matched.
				foreach (DataRow row in dt.Rows) {
					key = DataDo.Get(keyAttr, row);
					node = _node.SelectSingleNode(nodeName + "[@" + keyAttr + "=" + ElviBex.XmlDomNode.ToXPathLiteral(key) + "]");
					if (node == null) {
						continue;
					}
					foreach (string name in cols) {
						value = DataDo.Get(name, row);
						XmlDo.SetAttr(name, value, node);
					}
				}
				return true;
			} catch (Exception exp) {
				Todo.DebugOut("XmlElem.WriteTable();  Error: " + exp.Message);
				return false;
			}
		}

		#region 相关节点操作
		/// <summary>
		/// Returns null both when nothing matches and when the path throws; the second case is
		/// logged.
		/// </summary>
		public XmlElem GetElem(string path) {
			XmlNode xn = null;
			try {
				xn = _node.SelectSingleNode(path);
			} catch (Exception exp) {
				Todo.DebugOut("[XmlElem.SureGetNode] 获取指定节点'" + path + "'出现异常：" + exp.Message);
			}
			if (xn == null) return null;
			return new XmlElem(xn);
		}

		/// <summary>
		/// nodeName serves both as the XPath and as the new element's name, so creation only
		/// succeeds for a plain element name. Otherwise the result is the first match, or a new
		/// empty child appended last.
		/// </summary>
		public XmlElem GetElemSure(string nodeName) {
			XmlNode xn = null;
			try {
				xn = _node.SelectSingleNode(nodeName);
				if (xn == null) {
					XmlElement ele = _node.OwnerDocument.CreateElement(nodeName);
					_node.AppendChild(ele);
					xn = ele;
				}
			} catch (Exception exp) {
				Todo.DebugOut("[XmlElem.SureGetNode] 获取指定/创建节点'" + nodeName + "'出现异常：" + exp.Message);
				return null;
			}
			if (xn == null) return null;
			return new XmlElem(xn);
		}

		/// <summary>
		/// 根据 XPath 返回指定的节点列表
		/// </summary>
		/// <param name="path">XPath指向</param>
		/// <returns>节点列表</returns>
		public XmlNodeList GetNodes(string path) {
			try {
				return _node.SelectNodes(path);
			} catch (Exception exp) {
				Todo.DebugOut("DOM Select Many Error: " + exp.Message);
				return null;
			}
		}

		/// <summary>
		/// XmlNode.AppendChild moves a node already in the tree, and a node from another document
		/// throws, which returns false.
		/// </summary>
		public bool AppendChild(XmlElem childNode) {
			try {
				if (_node == null
					|| childNode == null
					|| childNode._node == null)
					return false;
				_node.AppendChild(childNode._node);
				return true;
			} catch (Exception exp) {
				Todo.DebugOut("AppendChild  Error: " + exp.Message);
				return false;
			}
		}

		/// <summary>
		/// 删除自己
		/// </summary>
		/// <returns>是否成功</returns>
		public bool RemoveSelf() {
			try {
				// A node without a parent makes ParentNode null, so this throws; the method then
				// returns false and the wrapper keeps its node.
				_node.ParentNode.RemoveChild(_node);
				_node = null;
				return true;
			} catch (Exception exp) {
				Todo.DebugOut("Remove Self Error: " + exp.Message);
				return false;
			}
		}
		#endregion

		#region 重载了隐式转换
		/// <summary>
		/// Converting a null wrapper throws inside the try and yields null.
		/// </summary>
		public static implicit operator XmlNode(XmlElem xdn) {
			try {
				return xdn._node;
			} catch (Exception exp) {
				Todo.DebugOut("XmlElem convert to XmlNode Error: " + exp.Message);
				return null;
			}
		}
		#endregion
	}

}
