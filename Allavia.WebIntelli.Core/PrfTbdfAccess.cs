/*
 * Keeps the part register file (PRF) and the toolbox definition file (TBDF) as two static XML
 * documents, loaded once by the static constructor and shared by every caller. Group and part
 * edits change the PRF first and then mirror the change into the TBDF, saving each document after
 * its edit. The mirroring relies on TBDF toolFolder ids equalling PRF partGroup names, and on
 * toolNode ids equalling part names. Every lookup builds its XPath through _XPathLiteral. The read
 * methods turn a part's child elements into DataTables, and the style-template methods return CSS
 * text or a script-style list string.
 */
using System;
using System.Data;
using System.Text;
using System.Xml;
using Allavia.Quick;
using Allavia.WebIntelli.Common;

namespace Allavia.WebIntelli.Core
{
	#region "  PrfTbdfAccess  "
	/// <summary>
	/// 对PRF、TBDF额集中访问类
	/// </summary>
	public static class PrfTbdfAccess
	{
		static private XmlDoc PrfDom;	// 元件注册文件对象
		static private XmlDoc TbdfDom;	// 工具箱定义文件对象

		/// <summary>
		/// 静态构造函数，用于初始化注册及工具箱文件对象
		/// </summary>
		static PrfTbdfAccess()
		{
			// Each document loads from its configured path whenever the freshly created XmlDoc
			// does not report itself ready.
			PrfDom = new XmlDoc();
			TbdfDom = new XmlDoc();

			if ( !PrfDom.IsReady )
			{
				string sPrfPath = Common.Common.GetPath( "PartsRegisterFile" );
				PrfDom.Load( sPrfPath );
			}
			if (!TbdfDom.IsReady)
			{
				string sTbdfPath = Common.Common.GetPath( "ToolBoxDefineFile" );
				TbdfDom.Load( sTbdfPath );
			}
		}

		/// <summary>
		/// 元件注册文件(PRF)根节点，为了去掉以后类中轻易的修改PRF，故将PRF访问器完全在本类中实现
		/// </summary>
		internal static XmlElem RootNode
		{
			get { return PrfDom.RootElem; }
		}

		/// <summary>
		/// 将字符串写成XPath字符串字面量
		/// </summary>
		private static string _XPathLiteral( string value )
		{
			// XPath 1.0 string literals have no escape character, so the delimiter is chosen to
			// avoid the quote inside the value. A value that holds both quote types is built with
			// concat(). For example, a'b"c becomes concat('a',"'",'b"c'), and null becomes ''.
			if ( value == null ) value = "";
			if ( value.IndexOf('\'') < 0 ) return "'" + value + "'";
			if ( value.IndexOf('"') < 0 ) return "\"" + value + "\"";
			return "concat('" + value.Replace( "'", "',\"'\",'" ) + "')";
		}

		internal static bool IsPartExists( string partName )
		{
			// Searches at any depth, so a part is found whatever group it sits in.
			XmlElem selNode = PrfDom.GetElem("//part[@name=" + _XPathLiteral(partName) + "]");
			if ( selNode != null) return true;
			else return false;
		}

		/// <summary>
		/// 添加子类到元件工具箱(PRF)及工具箱定义文件(TBDF)
		/// </summary>
		/// <param name="groupName">子类的ID值</param>
		/// <param name="title">子类的标题</param>
		/// <returns>操作成功or失败</returns>
		internal static bool AddGroup( string groupName,  string title )
		{
			try 
			{
				// 在PRF添加分类项
				bool ok = _AddGroupToPRF( groupName, title );
				ok = _AddGroupToTBDF( groupName, title );
				// Both documents are saved only after the TBDF addition reports success, and any
				// exception yields false.
				if( !ok ) return false;

				PrfDom.Save();
				TbdfDom.Save();

				return true;
			}
			catch(Exception) { return false; }
		}

		/// <summary>
		/// 从元件注册文件(PRF)及工具箱定义文件(TBDF)删除子类
		/// </summary>
		/// <param name="groupName">子类的ID值</param>		
		/// <returns>操作成功or失败</returns>
		internal static bool DeleteGroup( string groupName )
		{
			// Only an empty group is removed from the PRF. The PRF is then saved before the TBDF
			// folder is removed, and a non-empty group changes nothing and returns false.
			bool ok = _DelGroupFromPRF( groupName );
			if( ok )
			{
				// PRF已经删除则必须保存
				PrfDom.Save();

				_DelGroupFromTBDF( groupName );
				TbdfDom.Save();
			}
			return ok;
		}

		internal static void RenameGroup( string groupName,  string newName )
		{
			// The new name goes into the PRF title attribute and the TBDF caption attribute. The
			// name and id attributes used for lookups stay the same.
			_RenameGroupInPRF( groupName, newName );
			PrfDom.Save();
			_RenameGroupInTBDF( groupName, newName );
			TbdfDom.Save();
			return ;
		}

		/// <summary>
		/// 添加元件到元件工具箱(PRF)及工具箱定义文件(TBDF)
		/// </summary>
		/// <param name="group">子类的ID值</param>
		/// <param name="regXml">元件特征信息的XML字符串</param>
		/// <param name="partName">元件的ID值</param>		
		/// <returns>操作成功or失败</returns>
		internal static bool AddPart( string group, string regXml, string partName )
		{
			try
			{
				// regXml is appended as raw markup to the group's inner XML, so it must be a
				// well-formed fragment containing the part element.
				XmlNode group_ = PrfDom.GetElem("//parts/partGroup[@name=" + _XPathLiteral(group) + "]");
				if( group_!= null )
				{
					group_.InnerXml += regXml;
					// The PRF must hold the new part before _AddPartToTBDF runs, because that
					// method reads the part's PRF siblings to choose its toolbox position.
					PrfDom.Save();

					_AddPartToTBDF( partName );
					TbdfDom.Save();

					return true;
				}
				return false;
			}
			catch(Exception ex) 
			{ 
				// Any failure, including one from the TBDF insertion, surfaces as the application
				// exception with code -1.
				throw new InnerAppExp( "添加部件异常 " + ex.Message, -1 ); 
			}
		}


		/// <summary>
		/// 删除子类元件
		/// </summary>
		/// <param name="partName">被删除元件名称</param>
		/// <returns>为真表示操作成功</returns>
		internal static bool DeletePart( string partName )
		{
			try 
			{
				// 在PTF删除元件
				bool ok = _DelPartFromPRF( partName );
				// 在TBDF中工具箱节点删除元件
				ok = _DelPartFromTBDF( partName );
				// Both documents are saved only when the TBDF removal succeeds. Exceptions thrown
				// by the helpers are caught and reported as false.
				if (!ok) return false;

				PrfDom.Save();
				TbdfDom.Save();

				return true;
			}
			catch(Exception) 
			{ 
				return false; 
			}

		}

		/// <summary>
		/// 修改元件的标题
		/// </summary>
		/// <param name="partName">元件名称</param>
		/// <param name="newName">新的元件标题</param>
		internal static void RenamePart( string partName,  string newName )
		{
			_SetPartInPRF( partName, "title", newName );
			PrfDom.Save();
			_SetPartInTBDF( partName, "title", newName );
			TbdfDom.Save();
			return ;
		}

		/// <summary>
		/// 向导中显示元件选择区
		/// </summary>
		/// <param name="partName">元件名称</param>
		internal static void ShowPart( string partName )
		{
			// Showing a part clears its hidden flag and inserts a toolbox node again at the
			// position given by its PRF neighbours.
			_SetPartInPRF( partName, "hidden", "false" );
			PrfDom.Save();

			_AddPartToTBDF( partName );
			TbdfDom.Save();

			return ;
		}
		/// <summary>
		/// 向导中隐藏元件选择区
		/// </summary>
		/// <param name="partName">元件名称</param>
		internal static void HidePart( string partName )
		{
			// Hiding keeps the part registered in the PRF and only removes its node from the
			// toolbox.
			_SetPartInPRF( partName, "hidden", "true" );
			PrfDom.Save();

			//将元件从工具箱TBDF中删除
			_DelPartFromTBDF( partName );
			TbdfDom.Save();
			return ;
		}

		/// <summary>
		/// 读取并复制[part]节点中：file\parames\settings节点及其儿子;
		/// 之所以这样处理是因为读取XML<file value="" type=""/>这样的节点时
		/// 无法读取属性值，只有读取字节点级才可以读出。
		/// </summary>
		/// <param name="partName">元件名称</param>
		/// <returns>包含<file/>的sXml;失败则返回""</returns>
		internal static string GetPartNodeInnerXml( string partName )
		{
			// The outer XML of each child element named files, parames, settings or contentSource
			// is concatenated in document order. Other children are skipped, and an unknown part
			// yields "".
			XmlNode partNode = PrfDom.GetElem("//part[@name=" + _XPathLiteral(partName) + "]");
			if( partNode == null) return "";

			string sName = "";
			StringBuilder sb = new StringBuilder( 128 );
			foreach( XmlNode child in partNode.ChildNodes )
			{
				if(! (child is XmlElement) )continue;

				sName = child.Name;
				if( sName == "files" || sName == "parames" || sName == "settings" || sName == "contentSource" )
				{
					sb.Append( child.OuterXml );
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// 取得元件在PRF中的节点
		/// </summary>
		/// <param name="partName">元件名称</param>
		/// <returns>为null表示失败</returns>
		internal static XmlNode GetPartRootNode( string partName )
		{	
			XmlNode partNode = PrfDom.GetElem( "//part[@name=" + _XPathLiteral(partName) + "]" );
			return partNode;
		}


        /// <summary>
        /// 添加新元件后，将元件目录下的文件拷贝到目标路径下
        /// </summary>
        /// <param name="partName">元件名</param>
        /// <param name="ctrlId">元件Id</param>
        /// <param name="InSiteBinPath">insite/bin路径</param>
        /// <param name="InSitePartsPath">insite/parts路径</param>
        /// <param name="FactoryPartsPath">factory/parts路径</param>
        internal static void ControlFunction(string partName, string ctrlId, string InSiteBinPath, string InSitePartsPath, string FactoryPartsPath) 
        {
            // For each file entry of the part whose source exists in the factory folder, the file
            // is copied by type. A mainpage file goes to the site's part folder renamed to
            // ctrlId.ascx, which is the path PartConfigAccess opens. A maincode file goes to the
            // same folder under its own name, and a mainlib file goes to the bin folder. Other
            // types are skipped.
            Todo.DebugOut("CopyPartFiles start partName=" + partName + " ctrlId=" + ctrlId);
            XmlNodeList partLs = PrfDom.GetNodes("//part");
            Todo.DebugOut("CopyPartFiles test, part count=" + partLs.Count);
            XmlNodeList nodeLs = PrfDom.GetNodes("//part[@name=" + _XPathLiteral(partName) + "]/files/file");

            if (nodeLs == null) return;
            Todo.DebugOut("CopyPartFiles ready for foreach, count=" + nodeLs.Count);
            string sFileName, sTypeLower, filePath;
            string sToPath = "";
            foreach (XmlNode childNode in nodeLs) 
            {
                sFileName = XmlDo.GetAttr("value", childNode);
                sTypeLower = XmlDo.GetAttr("type", childNode).ToLower();
                // FactoryPartsPath is joined without a separator. For example, "F:\Parts\" with
                // part "News" and value "News.ascx" gives "F:\Parts\News\News.ascx".
                filePath = FactoryPartsPath + partName + "\\" + sFileName;
                Todo.DebugOut("CopyPartFiles srcFilePath=" + filePath);
                if (!FileDo.IsExists(filePath)) continue;
                Todo.DebugOut("CopyPartFiles fileType=" + sTypeLower);

                if (sTypeLower == "mainpage")
                {
                    sToPath = InSitePartsPath + partName;
                    sFileName = ctrlId + ".ascx";
                }
                else if (sTypeLower == "maincode")
                {
                    sToPath = InSitePartsPath + partName;
                }
                else if (sTypeLower == "mainlib")
                {
                    sToPath = InSiteBinPath;
                }
                else continue;

                Todo.DebugOut("CopyPartFiles srcFilePath=" + filePath);
                Todo.DebugOut("CopyPartFiles dstFilePath=" + sToPath);
                Todo.DebugOut("CopyPartFiles fileName=" + sFileName);

                // An existing destination file is never overwritten, so a second placement with
                // the same control id keeps the first copy.
                if (FileDo.IsExists(sToPath + "\\" + sFileName)) //是否已经存在？
                {
                    Todo.DebugOut("CopyPartFiles file '" + sFileName + "' is exists");
                    continue;
                }
                FileDo.Copy(filePath, sToPath, sFileName);
            }
        }

        /// <summary>
        /// 读xml节点到datatable中（<files> includes file）
        /// </summary>
        /// <param name="partName">元件名</param>
        /// <returns>type和value</returns>
        internal static DataTable ReadFileTable(string partName)
        {
            XmlElem ele = PrfDom.GetElem("//part[@name=" + _XPathLiteral(partName) + "]/files");
            if (ele == null)
                return null;
            // Returns null when the part or its files element is missing. Otherwise each file
            // child becomes a row with type and value columns.
            return ele.ReadChildNodesTable("file", "type,value");
        }

        internal static DataTable ReadSettingTable(string partName) 
        {
            XmlElem ele = PrfDom.GetElem("//part[@name=" + _XPathLiteral(partName) + "]/settings");
            if (ele == null)
                return null;
            // These are the part's registered settings, which PartConfigAccess uses when it is not
            // tied to a page.
            return ele.ReadChildNodesTable("setting", "name,title,type,value");
        }

        internal static DataTable ReadStyleTable(string partName)
        {
            XmlElem ele = PrfDom.GetElem("//part[@name=" + _XPathLiteral(partName) + "]/styles");
            if (ele == null)
                return null;
            // The columns include locate, cssAttr, cssClass, styleAttr and inlineStyle, which are
            // the fields the ascx style rewrite reads.
            return ele.ReadChildNodesTable("style", "name,title,locate,cssAttr,cssClass,styleAttr,inlineStyle");
        }

        internal static bool WriteSettingTable(string partName, DataTable settingTable) 
        {
            XmlElem ele = PrfDom.GetElem("//part[@name=" + _XPathLiteral(partName) + "]/settings");
            if (ele == null)
                return false;
            // Passes name as the key column and value as the column to write. Returns false when
            // the part has no settings element.
            return ele.WriteChildNodesTable("setting", "name", "value", settingTable);
        }

        internal static bool WriteStyleTable(string partName, DataTable styleTable) 
        {
            XmlElem ele = PrfDom.GetElem("//part[@name=" + _XPathLiteral(partName) + "]/styles");
            if (ele == null)
                return false;
            // Passes name as the key column and cssClass and inlineStyle as the columns to write.
            return ele.WriteChildNodesTable("style", "name", "cssClass,inlineStyle", styleTable);
        }

        /// <summary>
        /// 基础方法：在PRF中加入分类节点
        /// </summary>
        /// <param name="groupName">分类名称</param>
        /// <param name="title">title属性值</param>
        /// <returns>是否成功</returns>
        private static bool _AddGroupToPRF( string groupName, string title )
        {
            try 
            {
                // 在PRF添加分类项
                XmlElem parts = PrfDom.RootElem;
                // The new partGroup is created under the PRF root and carries the name used for
                // lookups and the displayed title.
                XmlElem partGroup = PrfDom.CreateElem("partGroup", parts);
                partGroup.SetAttr( "name", groupName );
                partGroup.SetAttr( "title", title );
                return true;
            }
            catch(Exception ) 
            {
                return false; 
            }


        }
        /// <summary>
        /// 基础方法：在PRF删除分类子节点
        /// </summary>
        /// <param name="groupName">分类名称</param>
        private static bool _DelGroupFromPRF( string groupName )
        {
            // 在PRF删除分类项
            XmlElem group = PrfDom.GetElem("//partGroup[@name=" + _XPathLiteral(groupName) + "]");
            // A group with any child node is kept, and the caller is told the delete failed.
            if (group.ChildNodes.Count == 0) 
            {
                XmlDo.Remove( group );
                return true;
            }
            else 
                return false;
        }

        private static void _RenameGroupInPRF( string groupName, string newName )
        {
            XmlElem group = PrfDom.GetElem("//partGroup[@name=" + _XPathLiteral(groupName) + "]");
            group["title"] = newName;
            return ;
        }
		
		
		
		/// <summary>
		/// 基础方法：在TBDF中加入分类节点
		/// </summary>
		/// <param name="catgId">分类member的ID值</param>
		/// <param name="catgName">分类工具箱上的标题</param>
		/// <returns></returns>
		private static bool _AddGroupToTBDF( string catgId, string catgName )
		{
			try					// 在TBDF添加分类项
			{
				// The toolbox folder's id equals the PRF group name, which is how the later rename
				// and delete operations find it again.
				XmlElem root = TbdfDom.GetElem( "SolidToolbox" );

				XmlElem obje = TbdfDom.CreateElem( "toolFolder",root );
				obje.SetAttr( "id", catgId );
				obje.SetAttr( "caption", catgName );
				return true;

			}
			catch(Exception ) { return false; }
		}
		/// <summary>
		/// 基础方法：在TBDF删除分类子节点
		/// </summary>
		/// <param name="groupName">分类名称</param>
		private static void _DelGroupFromTBDF( string groupName )
		{
			XmlNode obje = TbdfDom.GetElem( "//toolFolder[@id=" + _XPathLiteral(groupName) + "]" );
			XmlDo.Remove( obje );
		}

		private static void _RenameGroupInTBDF( string groupName, string newName )
		{
			XmlElem obje = TbdfDom.GetElem( "//toolFolder[@id=" + _XPathLiteral(groupName) + "]" );
			obje["caption"] = newName;
		}
		/// <summary>
		/// 基础方法：在PRF删除节点
		/// </summary>
		/// <param name="partName">分类名称</param>
		private static bool _DelPartFromPRF( string partName )
		{
			try
			{
				// 在PRF删除元件
				XmlNode part = PrfDom.GetElem("//part[@name=" + _XPathLiteral(partName) + "]");
				// Removal failures are rethrown as the application exception instead of returning
				// false.
				XmlDo.Remove( part );
				return true;
			}
			catch(Exception ex) 
			{ 
				throw new InnerAppExp( "", "" + ex.Message, -1 );
			}
		}

		private static void _SetPartInPRF( string partName,  string attrName, string attrValue )
		{
			// An empty attribute name or value is ignored silently, so an attribute can never be
			// cleared through this method.
			if( attrName == "" || attrValue == "" ) return ;
			try
			{
				XmlElem part = PrfDom.GetElem("//part[@name=" + _XPathLiteral(partName) + "]");
				part[attrName] = attrValue;
				return ;
			}
			catch(Exception ex) 
			{ 
				throw new InnerAppExp( "", "" + ex.Message, -1 );
			}
		}
		/// <summary>
		/// 基础方法：在TBDF中加入元件节点
		/// 规划：工具箱中节点与元件注册文件中节点中预定义属性均一致
		/// 设置元件节点caption、iconNum与PRF中part节点的同名属性一致
		/// call暂以为空
		/// </summary>
		/// <param name="partName">分类member的ID值</param>
		/// <returns></returns>
		private static bool _AddPartToTBDF( string partName )
		{
			try
			{
				// The new toolNode copies the part's name to id, title to caption and icon to
				// iconNum, with an empty call. Its position mirrors the PRF order. It goes before
				// the toolbox node of the next sibling part, else after the node of the previous
				// sibling, else right after the group's toolFolder as that folder's sibling. If
				// the needed counterpart is missing, nothing is inserted and the result is false.
				XmlNode part = PrfDom.GetElem("//part[@name=" + _XPathLiteral(partName) + "]");
				XmlNode prev = part.PreviousSibling;
				XmlNode next = part.NextSibling;

				string name = XmlDo.GetAttr("name", part);
				string title = XmlDo.GetAttr("title", part);
				string icon = XmlDo.GetAttr("icon", part);

				XmlElem newNode = TbdfDom.CreateElem( "toolNode" );
				newNode["id"] = name;
				newNode["caption"] = title;
				newNode["iconNum"] = icon;
				newNode["call"] = "";

				XmlNode tbdfNode, tbdfParent;
				if ( next != null )
				{
					string nextName = XmlDo.GetAttr("name", next);
					tbdfNode = TbdfDom.GetElem("//toolNode[@id=" + _XPathLiteral(nextName) + "]");
					if ( tbdfNode == null ) return false;
					tbdfParent = tbdfNode.ParentNode;
					tbdfParent.InsertBefore( newNode, tbdfNode );
				}
				else if ( prev != null )
				{
					string prevName = XmlDo.GetAttr("name", prev);
					XmlNode tbdfPrev = TbdfDom.GetElem("//toolNode[@id=" + _XPathLiteral(prevName) + "]" );
					if ( tbdfPrev == null ) return false;
					tbdfParent = tbdfPrev.ParentNode;
					tbdfParent.InsertAfter( newNode, tbdfPrev );
				}
				else
				{
					XmlNode grp = part.ParentNode;
					string grpName = XmlDo.GetAttr("name", grp);
					XmlNode grpTbdf = TbdfDom.GetElem("//toolFolder[@id=" + _XPathLiteral(grpName) + "]");
					if ( grpTbdf == null ) return false;
					tbdfParent = grpTbdf.ParentNode;
					tbdfParent.InsertAfter( newNode, grpTbdf );
				}
				return true;
			}
			catch(Exception ex) 
			{ 
				throw new InnerAppExp( "", "" + ex.Message, -1 );
			}
		}
		/// <summary>
		/// 基础方法：在TBDF删除节点
		/// </summary>
		/// <param name="partName">分类名称</param>
		private static bool _DelPartFromTBDF( string partName )
		{
			try
			{
				// The toolbox node is found by id, which equals the part name.
				XmlElem part = TbdfDom.GetElem("//toolNode[@id=" + _XPathLiteral(partName) + "]");
				XmlDo.Remove(part);
				return true;
			}
			catch(Exception ex) 
			{
				throw new InnerAppExp( "", "" + ex.Message, -1 );
			}
		}
		
		private static void _SetPartInTBDF( string partName,  string attrName, string attrValue )
		{
			// Like _SetPartInPRF, this skips empty names or values. It is used to keep the toolbox
			// caption in step with the PRF title.
			if( attrName == "" || attrValue == "" ) return ;
			try
			{
				XmlElem part = TbdfDom.GetElem("//toolNode[@id=" + _XPathLiteral(partName) + "]");
				part[attrName] = attrValue;
			}
			catch(Exception ex) 
			{
				throw new InnerAppExp( "", "" + ex.Message, -1 );
			}
		}

		/// <summary>
		/// 获取样式模板列表
		/// </summary>
		/// <param name="partName">元件名</param>
		/// <returns>真实值name\title</returns>
		internal static DataTable GetStyleTemplateList(string partName)
		{
			// Returns null when the PRF did not load or the part has no styleTemplates element.
			// Otherwise each template becomes a row with name and title.
			if (!PrfDom.IsReady) return null;

			XmlElem ele = PrfDom.GetElem("//part[@name=" + _XPathLiteral(partName) + "]/styleTemplates");
			if (ele == null)
				return null;
			return ele.ReadChildNodesTable("styleTemplate", "name,title");
		}

		/// <summary>
		/// 读取一个样式模板元素的内容
		/// </summary>
		/// <param name="partName">元件名</param>
		/// <param name="tempName">样式模板name</param>
		/// <returns>css代码</returns>
		internal static string ReadStyleTemplate(string partName, string tempName)
		{
			if (!PrfDom.IsReady) return "";

			XmlElem ele = PrfDom.GetElem("//part[@name=" + _XPathLiteral(partName) + "]/styleTemplates");
			if (ele == null)
				return "";

			XmlElem tpElem = ele.GetElem("styleTemplate[@name=" + _XPathLiteral(tempName) + "]");
			if (tpElem == null)
				return "";

			string baseName, tpBodyCss, baseBodyCss;
			// The template CSS is the first CDATA section of the styleTemplate element.
			tpBodyCss = tpElem.FirstCData;
			baseName = tpElem["inherit"];

			// 如果有继承则加上基础模板
			if ( baseName != "" )
			{
				XmlElem baseElem = ele.GetElem("baseTemplate[@name=" + _XPathLiteral(baseName) + "]");
				if ( baseElem != null )
				{
					baseBodyCss = baseElem.FirstCData;
					if ( baseBodyCss != "" )
					{
						tpBodyCss = baseBodyCss + "\r\n" + tpBodyCss;
					}
				}
			}
			return tpBodyCss;
		}

		/// <summary>
		/// 列出样式模板Json格式字串
		/// </summary>
		/// <param name="partName">元件名</param>
		/// <param name="color">颜色代码，目前很少用</param>
		/// <returns>如：[{name:'zdmb_001',title:'默认样式',imgSrc:'TempRes/PST_defalut_pv.gif'}]</returns>
		public static string ListStyleTemplateJson(string partName, string color)
		{
			// Returns null when there is no PRF or styleTemplates element, and "" when there is no
			// styleTemplate child. The output uses unquoted keys and single-quoted values that are
			// not escaped.
			if (!PrfDom.IsReady) return null;

			XmlElem ele = PrfDom.GetElem("//part[@name=" + _XPathLiteral(partName) + "]/styleTemplates");
			if (ele == null)
				return null;

			string partPath = "../Parts/" + partName + "//";
			string resFilesPath = "../TempRes/";

			System.Xml.XmlNodeList nodes;
			nodes = ele.GetNodes("styleTemplate");
			if (nodes == null || nodes.Count < 1) return "";

			string rtn = "[";
			string sName, sTitle, sPreviewFile;
			// With a single template, a missing preview file falls back to the shared default
			// image, while a missing name or title gives "". With several templates, any template
			// lacking a name, title or preview file is skipped.
			if (nodes.Count == 1)
			{
				XmlElem e = new XmlElem(nodes[0]);
				sName = e["name"];
				sTitle = e["title"];
				sPreviewFile = e["previewFile"];
				if (sName == "" || sTitle == "") return "";
				if (sPreviewFile == "")
					sPreviewFile = resFilesPath + "PST_defalut_pv.gif";
				else
					sPreviewFile = partPath + sPreviewFile;
				FileDo.RegularPath(ref sPreviewFile, false);

				rtn = rtn
					+ "{name:'" + sName
					+ "', title:'" + sTitle
					+ "', imgSrc:'" + sPreviewFile
					+ "'}]";
			}
			else
			{
				foreach (XmlNode n in nodes)
				{
					XmlElem e = new XmlElem(n);
					sName = e["name"];
					sTitle = e["title"];
					sPreviewFile = e["previewFile"];
					if (sName == "" || sTitle == "" || sPreviewFile == "") continue;
					sPreviewFile = partPath + sPreviewFile;
					FileDo.RegularPath(ref sPreviewFile, false);

					rtn = rtn
						+ "{name:'" + sName
						+ "',title:'" + sTitle
						+ "',imgSrc:'" + sPreviewFile
						+ "'},";
				}
				// Removes the comma left after the last object before closing the list.
				rtn = rtn.Substring(0, rtn.Length - 1);
				rtn += "]";
			}

			return rtn;
		}


	}		// End of PrfTbdfAccess 
	#endregion

}		// End of namespace
