using System;
using System.Xml;

namespace Allavia.Quick
{
	public class XmlDoc : GenericBaseClass
	{
		#region 属性
		/// <summary>
		/// Set only by a successful Load. LoadXml resets it to "", after which Save writes to an
		/// empty path that XmlDocument.Save rejects, so Save returns false.
		/// </summary>
		private string FilePath = "";
		/// <summary>
		/// 操作的xml文档实体。
		/// </summary>
		public XmlDocument Document
		{
			get
			{
				return _Doc;
			}
		}

		XmlDocument _Doc = null;
		#endregion

		/// <summary>
		/// 初始化一个“未准备工作状态”的xml文档。
		/// </summary>
		public XmlDoc()
		{
			_Doc = new XmlDocument();
		}
		/// <summary>
		/// 初始化一个操作path文档的类。	
		/// </summary>
		/// 调用此方法会自动完成初始化工作。
		/// <param name="path">xml文件路径。</param>
		public XmlDoc(string path)
		{
			_Doc = new XmlDocument();
			// A failed load does not throw; the instance is created but stays not ready.
			Load(path);
		}
		/// <summary>
		/// 开始操作path文档，调用此方法后就详细开始创建初始化工作。
		/// </summary>
		/// <param name="path">需要操作的文件路径。</param>
		/// <returns>返回操作的xmlDocument。</returns>
		public XmlDocument Load(string path)
		{
			try
			{
				_Doc.Load(path);
				FilePath = path;
				_isReady = true;
			}
			catch (Exception e)
			{
				_isReady = false;
				Todo.DebugOut("Load Xml Doc Error: " + e.Message);
			}
			return _Doc;
		}

		/// <summary>
		/// 操作xmlText文档，调用此方法后就详细开始创建初始化工作。
		/// </summary>
		/// <returns>返回操作的xmlDocument。</returns>
		public XmlDocument LoadXml(string xmlText)
		{
			try
			{
				_Doc.LoadXml(xmlText);
				FilePath = "";
				_isReady = true;
			}
			catch (Exception e)
			{
				_isReady = false;
				Todo.DebugOut("LoadXml Error: " + e.Message);
			}
			return _Doc;
		}

		/// <summary>
		/// 把xml数据保存回原来的文件。
		/// </summary>
		public bool Save()
		{
			try
			{
				// Clears the read-only attribute first so that overwriting a read-only file can
				// succeed.
				FileDo.SetReadOnly(FilePath, false);
				_Doc.Save(FilePath);
				return true;
			}
			catch (Exception e)
			{
				Todo.DebugOut("Save Xml Doc Error: " + e.Message);
				return false;
			}
		}

		/// <summary>
		/// 把xml数据保存为新的文件。
		/// </summary>
		public bool SaveAs(string path)
		{
			try
			{
				// Does not change FilePath, so a later Save still writes to the originally loaded
				// file.
				_Doc.Save(path);
				return true;
			}
			catch (Exception e)
			{
				Todo.DebugOut("SaveAs Xml Doc Error: " + e.Message);
				return false;
			}
		}

		/// <summary>
		/// Document.DocumentElement。
		/// </summary>
		public XmlElem RootElem
		{
			get
			{
				// Returns null until Load or LoadXml has succeeded.
				if (!_isReady) return null;
				try
				{
					return new XmlElem(_Doc.DocumentElement);
				}
				catch (Exception e)
				{
					Todo.DebugOut("get Doc.DocumentElement Error: " + e.Message);
					return null;
				}
			}
		}

		/// <summary>
		/// 创建的结点且没有任何父结点。
		/// </summary>
		public XmlElem CreateElem(string name)
		{
			if (!_isReady) return null;
			try
			{
				// The new element belongs to this document but is not attached to any parent yet.
				XmlElement elem = _Doc.CreateElement(name);
				return new XmlElem(elem);
			}
			catch (Exception e)
			{
				Todo.DebugOut("Create Node '" + name + "' Error: " + e.Message);
				return null;
			}
		}

		/// <summary>
		/// 创建结点并作为parentNode的子结点插入。
		/// </summary>
		public XmlElem CreateElem(string name, XmlNode parentNode)
		{
			if (!_isReady) return null;
			try
			{
				XmlElement elem = _Doc.CreateElement(name);
				parentNode.AppendChild(elem);
				return new XmlElem(elem);
			}
			catch (Exception e)
			{
				Todo.DebugOut("Create Node '" + name + "' in parentNode Error: " + e.Message);
				return null;
			}
		}

		/// <summary>
		/// 创建结点并作为parentNode的子结点插入在指定的index位置(index>=0&&index<parentNode.ChildNodes.Count)。
		/// </summary>
		public XmlElem CreateElem(string name, XmlNode parentNode, int index)
		{
			if (!_isReady) return null;
			try
			{
				XmlElement elem = _Doc.CreateElement(name);
				int nodeCount = parentNode.ChildNodes.Count;
				// An out-of-range index, including a negative one, appends instead. For example,
				// with 3 children, index 1 inserts before the second child, while index 3 or -1
				// appends at the end.
				if (index < 0 || index >= nodeCount)
				{
					parentNode.AppendChild(elem);
				}
				else
				{
					parentNode.InsertBefore(elem, parentNode.ChildNodes[index]);
				}
				return new XmlElem(elem);
			}
			catch (Exception e)
			{
				Todo.DebugOut("Create Node '" + name + "' in parentNode[" + index + "] Error: " + e.Message);
				return null;
			}
		}

		/// <summary>
		/// 新创建的结点作为Document.DocumentElement的子结点插入。
		/// </summary>
		public XmlElem CreateElemInRoot(string name)
		{
			if (!_isReady) return null;
			try
			{
				XmlElement elem = _Doc.CreateElement(name);
				_Doc.DocumentElement.AppendChild(elem);
				return new XmlElem(elem);
			}
			catch (Exception e)
			{
				Todo.DebugOut("Create Node '" + name + "' In Root Error: " + e.Message);
				return null;
			}
		}


		/// <summary>
		/// select 单个节点（day by day... of Document.DocumentElement。）
		/// </summary>
		public XmlElem GetElem(string path)
		{
			if (!_isReady) return null;
			XmlNode node = null;
			try
			{
				// The path is an XPath expression evaluated from the document node. An invalid
				// expression is logged and yields null.
				node = _Doc.SelectSingleNode(path);
			}
			catch (Exception e)
			{
				Todo.DebugOut("DOM Select One Error: " + e.Message);
			}
			if (node == null) return null;
			return new XmlElem(node);
		}

		/// <summary>
		/// select 一组节点（day by day... of Document.DocumentElement。）
		/// </summary>
		public XmlNodeList GetNodes(string path)
		{
			XmlNodeList nodeList = null;
			// Returns the raw XmlNodeList rather than XmlElem wrappers. It is null when the
			// document is not ready or the XPath is invalid, and an empty list when nothing
			// matches.
			if (!_isReady) return nodeList;
			try
			{
				nodeList = _Doc.SelectNodes(path);
			}
			catch (Exception e)
			{
				Todo.DebugOut("DOM Select Many Error: " + e.Message);
			}
			return nodeList;
		}
	}
}
