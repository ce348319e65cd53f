/*
 * Keeps one page's layout as an XML tree and edits it in place. The tree holds panel elements that
 * contain ctrl elements, and each ctrl carries parames, settings, contentSource and a generated
 * style block; a pageData element holds page-level values. The constructor loads the tree only
 * when the page carries a site root path, and most methods check IsReady before touching it.
 * Controls and panels are found by XPath on their id attribute. Changes reach disk through Save,
 * which sometimes runs inside a helper such as _WritePartBoxStyle rather than in the caller. Style
 * output flows from a control's parames through _InsertStyle into CSS, border HTML and an outer
 * box style, each stored as CDATA under the control's style element.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Collections;
using System.Collections.Specialized;
using System.Data;

using Allavia.Quick;
using Allavia.WebIntelli.Common;
using Allavia.WebIntelli.Data;

namespace Allavia.WebIntelli.Core
{
	// 3.1.3  一个 PDF 文件的操作功能类
	internal class PdfAccess
	{
		#region 属性
		/// <summary>
		/// The single in-memory tree that every read and write goes through; nothing reaches the
		/// file until Save is called on it.
		/// </summary>
		private XmlDoc _pdfDom = new XmlDoc();			// 参考 PDF 文件的 XML 文档树
		private WebSite _ownerSite = null;				// 此页面对应的站点
		/// <summary>
		/// Passed to the border template reader so it can resolve border templates against the site
		/// folder.
		/// </summary>
		private string _ownerSiteRootPath = "";			// 网站根目录物理路径
		private WebPage _ownerPage = null;				// 此页面对象
		/// <summary>
		/// Base path used by MappingPath.ByAutoPage when header and footer link URLs are mapped.
		/// </summary>
		private string _pageVirPath = "";				// 此页面的虚拟路径
		#endregion

		#region 构造函数
		/// <summary>
		/// If page, its site or the site root path is missing, no field is set and Load is never
		/// called, so IsReady keeps reporting the unloaded state.
		/// </summary>
		internal PdfAccess(string pdfPath, WebPage page)
		{
			// page 必须包含了相应的网站路径信息
			if( page != null && page.OwnerSite != null && page.OwnerSite.RootPath != "" )
			{
				_ownerPage = page;
				_ownerSite = page.OwnerSite;
				_ownerSiteRootPath = _ownerSite.RootPath;
				_pageVirPath = page.AspxVirtualPath;

				// Loading happens last so that the site fields are in place before any method can
				// run against a ready tree.
				LoadDom( pdfPath );
			}
		}
		#endregion

		#region 基本方法
		// 构建单区块结构
		internal bool SetPartCase(ArrayList CaseIDs, string name)
		{
			try
			{
				// Returns false without touching the tree when nothing was loaded.
				if( !this._pdfDom.IsReady )
					return false;

				XmlElem cXdn;

				// 区块 panel
				foreach( string cId in CaseIDs )
				{
					// Existing panels are kept, so each call appends one new panel per id;
					// repeating an id produces duplicate panels.
					cXdn = _pdfDom.CreateElemInRoot( "panel" );
					cXdn["id"] = cId;
				}

				// 模板 template
				_pdfDom.RootElem["template"] = name;

				// One Save covers all the panels plus the template attribute set just above.
				SaveDom();
				return true;
			}
			catch( InnerAppExp detEx )
			{
				// InnerAppExp passes through unchanged, while any other exception is wrapped with
				// the method name and code -1, the same pattern the other try blocks use.
				throw detEx;
			}
			catch( Exception ex )
			{
				throw new InnerAppExp ("[PdfAccess.SetPartCase]", ex, -1);
			}
		}

		// 加载存储区块结构和内容配置信息的PDF文件
		private void LoadDom( string pdfPath )
		{
			// 如果已经加载过不用再加
			if( !_pdfDom.IsReady )
			{
				// Load is skipped when the tree is already ready, so a second call does not reload
				// or discard unsaved edits.
				_pdfDom.Load( pdfPath );
			}
		}

		// 存储整个 表格 到文件里面
		private void SaveDom()
		{
			_pdfDom.Save();
		}

		// 是否准备好了可以用
		internal bool IsReady
		{
			get
			{
				return _pdfDom.IsReady;
			}
		}

		// 加入控件标记到指定区块。
		internal string AppendCtrl(string partName, string panelId, int index)
		{
			try
			{
				if( !_pdfDom.IsReady )
					return "";

				// Returns "" rather than throwing when the panel is absent, so callers test the
				// result for an empty id.
				XmlNode pXmlNode = _pdfDom.GetElem( "//panel[@id='" + panelId + "']" );
				if ( pXmlNode == null )
					return "";

				// The new ctrl is placed at the given child position inside the panel.
				XmlElem cXdn = _pdfDom.CreateElem( "ctrl", pXmlNode, index );
				if( cXdn == null )
					return "";

				string cId = Todo.UniqueValue;
				cXdn[ "id" ] = cId;
				cXdn[ "name" ] = partName;

				// 导入控件内容
				cXdn.InnerXml = PrfTbdfAccess.GetPartNodeInnerXml( partName );

				// 导入控件信息
				XmlNode pNode = PrfTbdfAccess.GetPartRootNode( partName );
				// Setting InnerXml on the line above replaces only the child nodes, so the id and
				// name attributes survive. Title, hasAjax and allowStatic are copied only when the
				// part has a root node.
				if( pNode != null )
				{
					// 导入控件标题
					string title = XmlDo.GetAttr( "title", pNode );
					string hasAjax = XmlDo.GetAttr( "hasAjax", pNode );
					string allowStatic = XmlDo.GetAttr( "allowStatic", pNode );

					cXdn[ "title" ] = title;
					cXdn[ "hasAjax" ] = hasAjax;
					cXdn[ "allowStatic" ] = allowStatic;
				}

				// 导入控件配置文件里的作为范本的css和html
				_InsertStyle( cXdn, partName );

				// _InsertStyle must run after the part XML is imported, because it builds the
				// style from the parames that import brings in; if there are none it returns false
				// and the ctrl is saved without a style.
				_pdfDom.Save();

				return cId;
			}
			catch( InnerAppExp detEx )
			{
				throw detEx;
			}
			catch( Exception ex )
			{
				throw new InnerAppExp ("PdfAccess.AppendCtrl", ex, -1);
			}
		}

		// 移除一个 bfCtrl
		internal bool RemoveCtrl(string panelId, string ctrlId, string partsPath)
		{
			try
			{
				// No IsReady check is made here; an unloaded tree simply yields no match.
				XmlElem cXdn = _pdfDom.GetElem( "//ctrl[@id='" + ctrlId + "']" );

				if( cXdn == null )
					return false;

				// 删除部件在扩充控件的范本文件
				string partName = cXdn[ "name" ];
				// Both names must be single file-name parts before they are joined into a path.
				// For example, partsPath "parts\" with part "news" and id "abc" deletes
				// "parts\news\abc.ascx", so partsPath must already end with a separator.
				if( _IsNamePart( partName ) && _IsNamePart( ctrlId ) )
				{
					string delMCtrlPath = partsPath + partName + "\\" + ctrlId + ".ascx";
					FileDo.Delete( delMCtrlPath );
				}

				// Save runs only if the element was actually detached, but true is returned either
				// way once the ctrl was found.
				if( cXdn.RemoveSelf() )
					SaveDom();

				return true;
			}
			catch( InnerAppExp detEx )
			{
				throw detEx;
			}
			catch( Exception ex )
			{
				throw new InnerAppExp ("PdfAccess.RemoveCtrl", ex, -1);
			}
		}

		// 名称只能是单级的文件名部分
		private static bool _IsNamePart(string name)
		{
			// Rejects null, "." and "..", plus any name containing a character
			// Path.GetInvalidFileNameChars lists for the platform; on Windows those include both
			// slash kinds, so the name cannot reach another folder. An empty string passes.
			return name != null && name != "." && name != ".."
				&& name.IndexOfAny( Path.GetInvalidFileNameChars() ) < 0;
		}

		// 移动控件标记的位置
		internal bool MoveCtrl(string ctrlId, string panelId, int index)
		{
			try
			{
				XmlNode pXmlNode = _pdfDom.GetElem( "//panel[@id='" + panelId + "']" );
				if( pXmlNode == null )
					return false;
				// 如果是要删到最后的位置
				if( index <= pXmlNode.ChildNodes.Count )
				{
					XmlNodeList pList = pXmlNode.ChildNodes;
					XmlNode sCtrl = _pdfDom.GetElem( "//ctrl[@id='" + ctrlId + "']" );
					if( sCtrl == null )
						return false;
					// When index equals the child count, the XmlNodeList indexer yields null and
					// InsertBefore with a null reference appends at the end. InsertBefore also
					// detaches sCtrl from its old parent, so this works across panels as well.
					pXmlNode.InsertBefore( sCtrl, pList[ index ] );

					SaveDom();
				}

				return true;
			}
			catch( InnerAppExp detEx )
			{
				throw detEx;
			}
			catch( Exception ex )
			{
				throw new InnerAppExp ("PdfAccess.MoveCtrl", ex, -1);
			}
		}

		// 读取虚拟服务器节点属性
		internal string ReadVirColumnXml(string ctrlId)
		{
			// Only the first virtualColumn under the ctrl's contentSource is returned, as OuterXml
			// so that WriteVirColumnXml can take it back unchanged.
			XmlNode vCol = _pdfDom.GetElem( "//ctrl[@id='" + ctrlId + "']/contentSource/virtualColumn" );
			if( vCol == null )
				return "";
			else
				return vCol.OuterXml;
		}

		// 将桥接配置信息写入 控件的内容服务器节点里面 contentSource > virtualColumn 节点
		internal bool WriteVirColumnXml(string ctrlId, string virColXml)
		{
			// Empty id or XML is refused before any lookup.
			if( ctrlId == "" || virColXml == "" )
				return false;
			else
			{
				XmlElem virCXdn = _pdfDom.GetElem( "//ctrl[@id='" + ctrlId + "']/contentSource" );
				if( virCXdn == null )
					return false;
				else
				{
					// Assigning InnerXml replaces everything under contentSource, not just an
					// existing virtualColumn.
					virCXdn.InnerXml = virColXml;
					// The result reflects whether Save succeeded, unlike most writers here, which
					// ignore Save's result.
					if( _pdfDom.Save() )
						return true;
					else
						return false;
				}
			}
		}
		#endregion

		#region 控件配置
		// 读某控件的部件类型名称
		internal void GetPartName(string ctrlId, out string PartName, out string PartTitle)
		{
			// Both outputs are set to "" first so that every early return leaves defined values.
			PartName = "";
			PartTitle = "";

			if( !_pdfDom.IsReady )
				return;

			XmlElem cXdn = _pdfDom.GetElem( "//ctrl[@id='" + ctrlId + "']" );
			if( cXdn == null )
				return;

			PartName = cXdn[ "name" ];
			PartTitle = cXdn[ "title" ];
		}

		// 写入控件属性值
		internal bool WriteSettingTable(string ctrlId, DataTable settingTable)
		{
			if( !_pdfDom.IsReady )
				return false;
			else
			{
				XmlElem ctrlXdn = _pdfDom.GetElem( "//ctrl[@id='" + ctrlId + "']/settings" );
				if( ctrlXdn == null )
					return false;
				else
				{
					// A row needs both name and type. Only settings that already exist under the
					// ctrl are updated; unknown names are skipped and never created.
					foreach( DataRow row in settingTable.Rows )
					{
						// 去处理其下的每个属性节点
						string name = DataDo.Get( "name", row );
						string type = DataDo.Get( "type", row );
						string value = DataDo.Get( "value", row );

						if( name == "" || type == "" )
						{
							continue;
						}
						else
						{
							XmlElem sXdn = ctrlXdn.GetElem( "setting[@name='" + name + "']" );
							if( sXdn == null )
							{
								continue;
							}
							// TextBlock and HyperText values are stored as CDATA text, since they
							// may carry markup; every other type goes into the value attribute.
							// ReadSettingTable mirrors this split.
							if( type == "TextBlock" || type == "HyperText" )
								sXdn.FirstCData = value;
							else
								sXdn[ "value" ] = value;
						}
					}

					// Saves and returns true even if no row matched a setting.
					_pdfDom.Save();

					return true;
				}
			}
		}

		// 读取控件属性表
		internal DataTable ReadSettingTable(string ctrlId)
		{
			if( !_pdfDom.IsReady )
				return null;
			else
			{
				XmlNodeList sXnl = _pdfDom.GetNodes( "//ctrl[@id='" + ctrlId + "']/settings/setting" );
				// Null, not an empty table, signals that the ctrl has no settings.
				if( sXnl == null || sXnl.Count <= 0 )
					return null;
				else
				{
					// 创建 属性表
					DataTable outTable = new DataTable();
					DataDo.AddDataCol( outTable, "name" );
					DataDo.AddDataCol( outTable, "title" );
					DataDo.AddDataCol( outTable, "type" );
					DataDo.AddDataCol( outTable, "value" );

					string sType;
					DataRow row;
					XmlElem sXdn;
					
					foreach( XmlNode node in sXnl )
					{
						try
						{
							// A setting that throws while being read is logged and left out, so
							// the table can have fewer rows than there are setting nodes.
							row = outTable.NewRow();
							sXdn = new XmlElem( node );
							row[ "name" ] = sXdn[ "name" ];
							row[ "title" ] = sXdn[ "title" ];
							sType = sXdn[ "type" ];
							row[ "type" ] = sType;

							if( sType == "TextBlock" || sType == "HyperText" )
								row[ "value" ] = sXdn.FirstCData;	// 第一个 Value 是就是 CDATA
							else
								row[ "value" ] = sXdn[ "value" ];


							outTable.Rows.Add( row );
						}
						catch( Exception detEx )
						{
							Todo.DebugOut( "PdfAccess.ReadSettingTable   读取属性异常：" + detEx.Message );
						}
					}

					return outTable;
				}
			}
		}

		// 读全部部件[参数]信息
		internal NameValueCollection GetParameCol(string ctrlId)
		{
			if( !_pdfDom.IsReady )
				return null;
			else
			{
				XmlElem pXdn = _pdfDom.GetElem( "//ctrl[@id='" + ctrlId + "']/parames" );
				if( pXdn == null )
					return null;
				else
					return pXdn.ReadChildNodesCol( "parame", "name", "value" );
			}
		}
		/// <summary>
		/// Same read as the id-based overload but starts from an element already in hand, which
		/// lets _InsertStyle avoid a second XPath lookup.
		/// </summary>
		private NameValueCollection GetParameCol(XmlElem ctrlXdn)
		{
			if( ctrlXdn == null )
				return null;
			else
			{
				XmlElem pXdn = ctrlXdn.GetElem( "parames" );
				if( pXdn == null )
					return null;
				else
					return pXdn.ReadChildNodesCol( "parame", "name", "value" );
			}
		}
		// 写全部部件[参数]信息
		internal bool SetParameCol(string ctrlId, NameValueCollection pars)
		{
			if( !_pdfDom.IsReady )
				return false;
			else
			{
				XmlElem ctrlXdn = _pdfDom.GetElem( "//ctrl[@id='" + ctrlId + "']" );
				if( ctrlXdn == null )
					return false;
				else
				{
					// The whole parame list is written through WriteChildNodesCol, and the tree is
					// saved only when it reports success.
					XmlElem pXdn = ctrlXdn.GetElemSure( "parames" );
					if( pXdn == null )
						return false;
					else
					{
						// 把参数数据写进 XML
						bool result = pXdn.WriteChildNodesCol( "parame", "name", "value", pars );

						if( result )
							_pdfDom.Save();

						return result;
					}
				}
			}
		}

		// 获取一个部件的 parame 值
		internal string GetParame(string ctrlId, string parameName)
		{
			if( !_pdfDom.IsReady )
				return "";
			else
			{
				// A missing ctrl and a missing parame both give "", so the caller cannot tell an
				// empty value from an absent one.
				XmlElem parXdn = _pdfDom.GetElem( "//ctrl[@id='" + ctrlId + "']/parames/parame[@name='" + parameName + "']" );
				if( parXdn == null )
					return "";
				else
					return parXdn[ "value" ];
			}
		}
		// 为指定部件设定某个 Parame
		internal bool SetParame(string ctrlId, string parameName, string value)
		{
			if( !_pdfDom.IsReady )
				return false;
			else
			{
				XmlElem pXdn = _pdfDom.GetElem( "//ctrl[@id='" + ctrlId + "']/parames" );
				if( pXdn == null )
					return false;
				else
				{
					XmlElem parXdn = pXdn.GetElem( "parame[@name='" + parameName + "']" );
					if( parXdn == null )
					{
						// 如果没找到就创建一个新节点
						parXdn = _pdfDom.CreateElem( "parame", pXdn );
						if( parXdn == null )
							return false;

						parXdn[ "name" ] = parameName;
					}

					// Saves only when SetAttr succeeds.
					bool result = parXdn.SetAttr( "value", value );
					if( result )
						_pdfDom.Save();
					return result;
				}
			}
		}
		private string GetParame(XmlElem ctrlXdn, string parameName)
		{
			if( ctrlXdn == null )
				return "";
			else
			{
				XmlElem parXdn = ctrlXdn.GetElem( "parames/parame[@name='" + parameName + "']" );
				if( parXdn == null )
					return "";
				else
					return parXdn[ "value" ];
			}
		}
		/// <summary>
		/// Works like the public SetParame but never saves; the float methods call it several times
		/// and rely on the later Save in _WritePartBoxStyle. It also fails when parames is absent,
		/// and those callers ignore its result.
		/// </summary>
		private bool SetParame(XmlElem ctrlXdn, string parameName, string value)
		{
			if( ctrlXdn == null )
				return false;
			else
			{
				XmlElem pXdn = ctrlXdn.GetElem( "parames" );
				if( pXdn == null )
					return false;
				else
				{
					XmlElem parXdn = pXdn.GetElem( "parame[@name='" + parameName + "']" );
					if( parXdn == null )
					{
						// 如果没找到就创建一个新节点
						parXdn = _pdfDom.CreateElem( "parame", pXdn );
						if( parXdn == null )
							return false;

						parXdn[ "name" ] = parameName;
					}

					parXdn[ "value" ] = value;

					return true;
				}
			}
		}

		// 为指定控件加入 CSS 样式
		internal bool InsertStyle(string ctrlId)
		{
			if( !_pdfDom.IsReady )
				return false;
			else
			{
				XmlElem ctrlXdn = _pdfDom.GetElem( "//ctrl[@id='" + ctrlId + "']" );
				if( ctrlXdn == null )
					return false;
				else
				{
					string partName = ctrlXdn[ "name" ];
					// Regenerates one ctrl's style; unlike FreshAllCtrlStyle it leaves the head
					// cache alone.
					return _InsertStyle( ctrlXdn, partName );
				}
			}
		}
		// 为当前面所有控件重新加入 CSS 样式
		internal bool FreshAllCtrlStyle()
		{
			if( !_pdfDom.IsReady )
				return false;
			else
			{
				XmlNodeList xnl = _pdfDom.GetNodes( "//ctrl" );
				// An empty document yields true without clearing the head cache or saving.
				if( xnl == null )
					return false;
				else if( xnl.Count < 1 )
					return true;
				else
				{
					XmlElem ctrlXdn;
					string partName;

					// A ctrl whose style cannot be built is skipped silently, because the return
					// value of _InsertStyle is ignored.
					foreach( XmlNode node in xnl )
					{
						ctrlXdn = new XmlElem( node );
						partName = ctrlXdn[ "name" ];

						// 为 ctrl 加入或更新 样式
						_InsertStyle( ctrlXdn, partName );
					}

					// 先清除资源头缓存
					ClearHeadCache();

					// ClearHeadCache and each _WritePartBoxStyle already save; this final Save
					// covers the case where no box style was written.
					_pdfDom.Save();

					return true;
				}
			}
		}

		// 为控件加入 CSS 样式 和 Html
		private bool _InsertStyle(XmlElem ctrlXdn, string partName)
		{
			try
			{
				if( ctrlXdn == null )
					return false;

				// 去的 ctrlXdn 的所有参数 NVC
				NameValueCollection parames = GetParameCol( ctrlXdn );

				// Without a parames element nothing is generated, and any style already stored for
				// the ctrl stays as it was.
				if( parames == null )
					return false;

				// 根据 parames 里的信息读取范本信息
				bool hasBorder = DataDo.GetBool( "hasBorder", parames );
				string borderInherit = DataDo.Get( "borderInherit", parames );
				string partTemplate = DataDo.Get( "partTemplate", parames );
				string borderTemplate = DataDo.Get( "borderTemplate", parames );

				string borderColor = DataDo.Get( "borderColor", parames );
				// The border color is normalised once and used both for $color in the part CSS and
				// for the border template.
				borderColor = GifColor.RegularColorStr( borderColor );

				string partCss = "";
				string borderCss = "";
				string frontHtml = "";
				string behindHtml = "";
				string partBoxStyle = "";

				// 读取部件样式范本
				partCss = PrfTbdfAccess.ReadStyleTemplate( partName, partTemplate );
				// 将部件样式里的 $color 替换为指定色
				TemplateManage.ReplaceColorByColor( borderColor, ref partCss );

				// With no border the border CSS and HTML stay "", and writing them below clears
				// any border output stored earlier.
				if( hasBorder )
				{
					// 读取边框范本
					TemplateManage.ReadBorderTemplate( borderTemplate
						, borderColor, _ownerSiteRootPath
						, out borderCss, out frontHtml, out behindHtml );

					// Header and footer markers are filled in only inside border HTML, since that
					// is where they come from.
					_ProcessHeadAndFoot( parames, ref frontHtml, ref behindHtml );
				}

				// 写进入 CSS 和 HTML
				_WriteCssAndHtml( ctrlXdn, partCss, borderCss, frontHtml, behindHtml );

				// 处理外层盒子样式
				_ProcessPartBoxStyle( parames, out partBoxStyle );

				// 写进入外层盒子样式
				_WritePartBoxStyle( ctrlXdn, partBoxStyle );

				// The Save of the whole tree happens inside _WritePartBoxStyle, so _InsertStyle
				// needs no Save of its own.
				return true;
			}
			catch( InnerAppExp detEx )
			{
				throw detEx;
			}
			catch( Exception ex )
			{
				throw new InnerAppExp ("PdfAccess._InsertStyle", ex, -1);
			}
		}

		// 根据 parame 中的数据生成 HTML 代码
		private void _ProcessHeadAndFoot(NameValueCollection parames, ref string frontHtml, ref string behindHtml)
		{
			string sTitleText		= DataDo.Get( "titleText", parames );
			int iLinkMode			= DataDo.GetInt( "moreLink_Mode", parames );
			string sShowText		= DataDo.Get( "moreLink_ShowText", parames );
			string sLinkUrl			= DataDo.Get( "moreLink_Url", parames );
			bool bIsNewOpen			= DataDo.GetBool( "moreLink_IsNewOpen", parames );

			string targetModel = "_self";
			// Links open in a new window only when moreLink_IsNewOpen is true; otherwise the
			// target is _self.
			if( bIsNewOpen )
				targetModel = "_blank";

			// 处理 admin://?a=pv&v=xxx 格式的地址 : 这里没解密
			sLinkUrl = MappingPath.ByAutoPage( sLinkUrl, _pageVirPath );

			string linkHtml = "";
			// Modes 0 to 2 place everything in the header and delete the footer block, from the
			// first footRow_Start marker to the last footRow_End across lines, case-insensitive.
			// Modes 3 and 4 keep the footer and put the link there; any other value only fills in
			// the title. For mode 2 with title "News", text "More" and link "/list.aspx", the
			// header shows "News" and the right slot shows <a class="b_link" href="/list.aspx"
			// target="_self">More</a>.
			if( iLinkMode >= 0 && iLinkMode <= 2 )
			{
				// 清除 footRow 里的内容
				behindHtml = footRowRg.Replace( behindHtml, "" );

				if( iLinkMode == 0 )	// 在页眉中间显示
				{
					linkHtml = sTitleText;
					_ReplaceLink( "headRow_Title", linkHtml, ref frontHtml );
				}
				else if( iLinkMode == 1 )	// 在页眉中间显示超链接
				{
					linkHtml = "<a class=\"b_link\" href=\""
						+ sLinkUrl
						+ "\" target=\"" + targetModel + "\">" 
						+ sTitleText
						+ "</a>";

					_ReplaceLink( "headRow_Title", linkHtml, ref frontHtml );
				}
				else	// 在页眉右侧显示超链接
				{
					linkHtml = "<a class=\"b_link\" href=\""
						+ sLinkUrl
						+ "\" target=\"" + targetModel + "\">" 
						+ sShowText
						+ "</a>";

					// In mode 2 the title stays plain text and the link uses the show text
					// instead.
					_ReplaceLink( "headRow_Title", sTitleText, ref frontHtml );
					_ReplaceLink( "headRow_Right", linkHtml, ref frontHtml );
				}
			}
			else
			{
				_ReplaceLink( "headRow_Title", sTitleText, ref frontHtml );
				linkHtml = "<a class=\"b_link\" href=\""
					+ sLinkUrl
					+ "\" target=\"" + targetModel + "\">" 
					+ sShowText
					+ "</a>";

				if( iLinkMode == 3 )	// 在页脚左侧显示超链接
				{
					_ReplaceLink( "footRow_Left", linkHtml, ref behindHtml );
				}
				else if( iLinkMode == 4 )	// 在页脚右侧显示超链接
				{
					_ReplaceLink( "footRow_Right", linkHtml, ref behindHtml );
				}
			}
			
			// 清除内容中所有的定位标记
			frontHtml = anyLocRg.Replace( frontHtml, "" );
			// Every remaining comment made only of letters, digits, hyphens and underscores is
			// stripped, which removes unused markers such as footRow_Left. Comments holding spaces
			// or other characters remain.
			behindHtml = anyLocRg.Replace( behindHtml, "" );
		}

		// 生成页眉的 HTML
		private void _ReplaceLink(string locate, string linkHtml, ref string contHtml)
		{
			// The marker name becomes part of a regex pattern; the names used in this class
			// contain only letters and underscores. Every occurrence is replaced, ignoring case.
			Regex rg = new Regex( "<!--"+ locate +"-->", RegexOptions.IgnoreCase );
			contHtml = rg.Replace( contHtml, linkHtml );
		}

		// 根据 部件[参数] 信息 控制 外层盒子 的样式
		private void _ProcessPartBoxStyle(NameValueCollection parames, out string style)
		{
			style = "";

			// 外边距
			string marginTop = DataDo.Get( "marginTop", parames );
			string marginLeft = DataDo.Get( "marginLeft", parames );
			string marginRight = DataDo.Get( "marginRight", parames );
			string marginBottom = DataDo.Get( "marginBottom", parames );
			// Each non-empty margin is appended in the order top, left, right, bottom. For
			// example, marginTop "10" alone with no width gives "margin-top:10px; width:100%;".
			if( marginTop != "" )
				style += "margin-top:" + _Value( marginTop );
			if( marginLeft != "" )
				style += "margin-left:" + _Value( marginLeft );
			if( marginRight != "" )
				style += "margin-right:" + _Value( marginRight );
			if( marginBottom != "" )
				style += "margin-bottom:" + _Value( marginBottom );
            

			// 尺寸 : 如果有自由定位，那么强制用 auto 来决定自己的大小(已经放弃，爱写就写吧)
			string defaultWidth = "width:100%;";
			int posX = 0, posY = 0;
			bool isFloat = DataDo.GetBool( "isFloat", parames );

			// Floating switches to absolute positioning at posX and posY, with an automatic
			// default width. For example, posX 20 and posY 30 give "position:absolute; left: 20px;
			// top:30px; " followed by "width:auto;" when no width parameter is set.
			if( isFloat )
			{
				int floatMode = DataDo.GetInt( "floatMode", parames );
				int direction = DataDo.GetInt( "direction", parames );
				posX = DataDo.GetInt( "posX", parames );
				posY = DataDo.GetInt( "posY", parames );

				style += "position:absolute; left: " + posX + "px; top:" + posY + "px; ";
				defaultWidth = "width:auto;";
			}

			string width = DataDo.Get( "width", parames );
			string height = DataDo.Get( "height", parames );
			// An explicit width overrides the default in both modes, and height is added only when
			// given.
			if( width != "" )
			{
				style += "width:" + _Value( width );
			}
			else
			{
				style += defaultWidth;
			}

			if( height != "" )
				style += "height:" + _Value( height );

			Todo.DebugOut( "[._ProcessPartBoxStyle] end   style=" + style );
		}

		// 获取正确的单位值
		private string _Value(string srcValue)
		{
			// 如果是纯数字那么加 px
			if( numberRg.IsMatch( srcValue ) )
			{
				return Todo.ToInt32( srcValue ).ToString() + "px; ";
			}
			// 否则说明 PE使用者 已经罗嗦了 单位 了
			else
				return srcValue + "; ";
		}

		// 网控制件内写入用来覆盖 componentPart 预设的 CSS 和 范本 CSS
		private bool _WriteCssAndHtml(XmlElem ctrlXdn, string partCss, string borderCss, string frontHtml, string behindHtml)
		{
			if( !_pdfDom.IsReady || ctrlXdn == null )
				return false;
			else
			{
				// Each of the four parts goes into its own CDATA child under style. Any part whose
				// child cannot be obtained is skipped, and true is still returned.
				XmlElem styleXdn = ctrlXdn.GetElemSure( "style" );
				if( styleXdn == null )
					return false;
				else
				{
					// 部件CSS
					XmlElem pcXdn = styleXdn.GetElemSure( "partCss" );
					if( pcXdn != null )
						pcXdn.FirstCData = partCss;

					// 边框CSS
					XmlElem ctXdn = styleXdn.GetElemSure( "borderCss" );
					if( ctXdn != null )
						ctXdn.FirstCData = borderCss;
					
					// 在部件外面的代码
					XmlElem fhXdn = styleXdn.GetElemSure( "frontHtml" );
					if( fhXdn != null )
						fhXdn.FirstCData = frontHtml;

					// 在部件里面的代码
					XmlElem bhXdn = styleXdn.GetElemSure( "behindHtml" );
					if( bhXdn != null )
						bhXdn.FirstCData = behindHtml;

					return true;
				}
			}
		}

		// 参考 PDF 结构中 partBoxStyle 罗嗦了
		private bool _WritePartBoxStyle(XmlElem ctrlXdn, string pbStyle)
		{
			if( !_pdfDom.IsReady || ctrlXdn == null )
				return false;
			else
			{
				XmlElem styleXdn = ctrlXdn.GetElemSure( "style" );
				if( styleXdn != null )
				{
					// 部件盒子外层样式
					XmlElem pbsXdn = styleXdn.GetElemSure( "partBoxStyle" );
					if( pbsXdn != null )
					{
						pbsXdn.FirstCData = pbStyle;

						// This Save persists the whole tree, including the parames and CSS changes
						// made earlier in the same call chain.
						_pdfDom.Save();

						return true;
					}
				}

				// False means the style or partBoxStyle child could not be obtained, and nothing
				// was saved.
				return false;
			}
		}

		// 部件里调用这个方法来读取自己的范本代码
		internal bool ReadCssAndHtml(string ctrlId, out string partCss, out string borderCss, out string frontHtml, out string behindHtml)
		{
			partCss = "";
			borderCss = "";
			frontHtml = "";
			behindHtml = "";

			if( !_pdfDom.IsReady )
				return false;
			else
			{
				Todo.DebugOut( "PdfAccess.ReadCssAndHtml    ctrlId=" + ctrlId );
				// Returns true whenever the style element exists, even if some of its four
				// children are missing; those outputs stay "".
				XmlElem styleRoot = _pdfDom.GetElem( "//ctrl[@id='" + ctrlId + "']/style" );
				Todo.DebugOut( "PdfAccess.ReadCssAndHtml    styleRoot=" + styleRoot );
				if( styleRoot == null )
					return false;
				else
				{
					XmlElem pcXdn = styleRoot.GetElem( "partCss" );
					Todo.DebugOut( "PdfAccess.ReadCssAndHtml    pcXdn=" + pcXdn );
					if( pcXdn != null )
						partCss = pcXdn.FirstCData;

					XmlElem ctXdn = styleRoot.GetElem( "borderCss" );
					Todo.DebugOut( "PdfAccess.ReadCssAndHtml    ctXdn=" + ctXdn );
					if( ctXdn != null )
						borderCss = ctXdn.FirstCData;

					XmlElem fhXdn = styleRoot.GetElem( "frontHtml" );
					Todo.DebugOut( "PdfAccess.ReadCssAndHtml    fhXdn=" + fhXdn );
					if( fhXdn != null )
						frontHtml = fhXdn.FirstCData;

					XmlElem bhXdn = styleRoot.GetElem( "behindHtml" );
					Todo.DebugOut( "PdfAccess.ReadCssAndHtml    bhXdn=" + bhXdn );
					if( bhXdn != null )
						behindHtml = bhXdn.FirstCData;

					return true;
				}
			}
		}

		// 读取指定名的数据
		internal string GetPageData(string dataName)
		{
			if( !_pdfDom.IsReady )
				return "";
			else
			{
				// An absent pageData, an absent entry and an empty value all give "".
				XmlElem xdn = _pdfDom.GetElem( "//pageData/data[@name='" + dataName + "']" );
				if( xdn == null )
					return "";
				else
					return xdn[ "value" ];
			}
		}
		// 设置某个 数据的值
		internal bool SetPageData(string dataName, string value)
		{
			if( !_pdfDom.IsReady )
				return false;
			else
			{
				// pageData is created under the root if missing, and a data entry is created and
				// named if missing, before the value is set.
				XmlElem xdn = _pdfDom.GetElem( "//pageData" );
				if( xdn == null )
				{
					xdn = _pdfDom.CreateElemInRoot( "pageData" );
					if( xdn == null )
						return false;
				}

				XmlElem dataXdn = xdn.GetElem( "data[@name='" + dataName + "']" );
				if( dataXdn == null )
				{
					dataXdn = _pdfDom.CreateElem( "data", xdn ) ;
					if( dataXdn != null )
						dataXdn.SetAttr( "name", dataName );
				}
				
				// Reached with null only when creating the data element failed.
				if( dataXdn == null )
					return false;
				else
				{
					bool result = dataXdn.SetAttr( "value", value );
					if( result )
						_pdfDom.Save();

					return result;
				}
			}
		}

		// 读取整个 data 数据
		internal NameValueCollection GetPageDataCol()
		{
			if( !_pdfDom.IsReady )
				return null;
			else
			{
				XmlElem xdn = _pdfDom.GetElem( "//pageData" );
				if( xdn == null )
					return null;
				else
					return xdn.ReadChildNodesCol( "data", "name", "value" );
			}
		}
		// 写入整个 data 数据
		internal bool SetPageDataCol(NameValueCollection datas)
		{
			if( !_pdfDom.IsReady )
				return false;
			else
			{
				// Creates pageData when absent, then writes the whole collection through
				// WriteChildNodesCol.
				XmlElem xdn = _pdfDom.GetElem( "//pageData" );
				if( xdn == null )
				{
					xdn = _pdfDom.CreateElemInRoot( "pageData" );
					if( xdn == null )
						return false;
				}

				bool result = xdn.WriteChildNodesCol( "data", "name", "value", datas );
				if( result )
					_pdfDom.Save();

				return result;
			}
		}

		// 清除 Head 中缓存的内容
		internal bool ClearHeadCache()
		{
			if( !_pdfDom.IsReady )
				return false;
			else
			{
				// A missing headCache node gives false; it is not created here.
				XmlElem cNode = _pdfDom.GetElem( "//pageData/headCache" );
				if( cNode == null )
					return false;
				else
				{
					bool result = cNode.SetFirstCData( "" );

					if( result )
						_pdfDom.Save();

					return result;
				}
			}
		}

		// 设置当前页面包含的文件
		internal bool SetUserFiles(string userFilesText)
		{
			// An empty text is refused, and pageData must already exist, since it is not created
			// here.
			if( !_pdfDom.IsReady || userFilesText == "" )
				return false;
			else
			{
				XmlElem xdn = _pdfDom.GetElem( "//pageData" );
				if( xdn == null )
					return false;
				else
				{
					XmlElem cNode = xdn.GetElemSure( "userFiles" );
					if( cNode == null )
						return false;
					else
					{
						bool result = cNode.SetFirstCData( userFilesText );

						if( result )
							_pdfDom.Save();

						return result;
					}
				}
			}
		}
		#endregion
        
		#region 控件自由定位属性操作
		/// <summary>
		/// 设置浮动的基本属性值
		/// </summary>
		/// <param name="ctrlId"></param>
		/// <param name="nvcPars"></param>
		/// <returns></returns>
		internal bool SetFloatParames(string ctrlId, NameValueCollection nvcPars)
		{
			// The caller's collection is modified in place so that the box style built from it
			// sees isFloat.
			if( !_pdfDom.IsReady || nvcPars == null )
				return false;
			else
			{
				XmlElem ctrlXdn = _pdfDom.GetElem( "//ctrl[@id='" + ctrlId + "']" );
				if( ctrlXdn == null )
					return false;
				else
				{
					XmlElem pXdn = ctrlXdn.GetElemSure( "parames" );
					if( pXdn == null )
						return false;
					else
					{
						// 先加入 isFloat
						nvcPars.Add( "isFloat", "true" );

						// 把参数数据写进 XML
						if( !pXdn.WriteChildNodesCol( "parame", "name", "value", nvcPars ) )
							return false;
						else
						{
							// 重新拿出 NVC 对象处理到 CSS Style 的外层盒子样式
							string pbStyle;
							// The style is built from the passed collection alone, so stored
							// parames that it does not carry, such as margins, do not shape this
							// box style.
							_ProcessPartBoxStyle( nvcPars, out pbStyle );

							// 把外层盒子样式写进 XML
							_WritePartBoxStyle( ctrlXdn, pbStyle );

							return true;
						}
					}
				}
			}
		}

		/// <summary>
		/// 开始自由定位
		/// </summary>
		/// <param name="ctrlId"></param>
		/// <param name="posX"></param>
		/// <param name="posY"></param>
		/// <param name="width"></param>
		/// <param name="height">没有传入值时在范本的 html 中就会直接去掉对 width 和 height 的CSS应用</param>
		/// <returns></returns>
		internal bool StartFloat(string ctrlId, int posX, int posY, string width, string height)
		{
			if( !_pdfDom.IsReady )
				return false;
			else
			{
				XmlElem ctrlXdn = _pdfDom.GetElem( "//ctrl[@id='" + ctrlId + "']" );
				if( ctrlXdn == null )
					return false;
				else
				{
					// 加几个特殊参数
					SetParame( ctrlXdn, "isFloat", "true" );		// 标记为自由定位模式
					// The two fixed numbers are the mode and direction values named in the
					// comments on these lines.
					SetParame( ctrlXdn, "floatMode", "1" );		// 标记为原始的闲置模式(FloatMode.NativeIdle)
					SetParame( ctrlXdn, "direction", "1" );		// 标记为顺时针旋转(FloatMode.Direction.Clockwise)
					SetParame( ctrlXdn, "posX", posX.ToString() );
					SetParame( ctrlXdn, "posY", posY.ToString() );

					// 设置固定大小
					int w;
					// Sizes are stored as realWidth and realHeight, only when they convert to a
					// positive number. The box style built below reads the width and height
					// parameters instead.
					if( width != "" )
					{
						w = Todo.ToInt32( width );
						if( w > 0 )
							SetParame( ctrlXdn, "realWidth", w.ToString() );
					}

					int h;
					if( height != "" )
					{
						h = Todo.ToInt32( height );
						if( h > 0 )
							SetParame( ctrlXdn, "realHeight", h.ToString() );
					}

					// 重新拿出 NameValueCollection 对象
					XmlElem pXdn = ctrlXdn.GetElem( "parames" );
					if( pXdn == null )
						return false;
					else
					{
						// The collection is read back from the tree so that the box style reflects
						// every stored parame, including the values just set.
						NameValueCollection pars = pXdn.ReadChildNodesCol( "parame", "name", "value" );
					
						// 重新拿出 NVC 对象处理到 CSS Style 的外层盒子样式
						string pbStyle;
						_ProcessPartBoxStyle( pars, out pbStyle );

						// 把外层盒子样式写进 XML
						_WritePartBoxStyle( ctrlXdn, pbStyle );

						// No explicit Save is needed here; _WritePartBoxStyle saves the tree,
						// which keeps the parame edits above.
						return true;
					}
				}
			}
		}

		/// <summary>
		/// 结束自由定位
		/// </summary>
		/// <param name="ctrlId"></param>
		/// <returns></returns>
		internal bool EndFloat(string ctrlId)
		{
			if( !_pdfDom.IsReady )
				return false;
			else
			{
				XmlElem ctrlXdn = _pdfDom.GetElem( "//ctrl[@id='" + ctrlId + "']" );
				if( ctrlXdn == null )
					return false;
				else
				{
					// 加几个特殊参数
					SetParame( ctrlXdn, "isFloat", "false" );		// 标记为不自由定位模式
					// 重新拿出 NameValueCollection 对象
					XmlElem pXdn = ctrlXdn.GetElem( "parames" );
					if( pXdn == null )
						return false;
					else
					{
						NameValueCollection pars = pXdn.ReadChildNodesCol( "parame", "name", "value" );
					
						// 重新拿出 NVC 对象处理到 CSS Style 的外层盒子样式
						string pbStyle;
						_ProcessPartBoxStyle( pars, out pbStyle );

						// 把外层盒子样式写进 XML
						_WritePartBoxStyle( ctrlXdn, pbStyle );

						return true;
					}
				}
			}
		}

		/// <summary>
		/// 移动控件
		/// </summary>
		/// <param name="ctrlId"></param>
		/// <param name="posX"></param>
		/// <param name="posY"></param>
		/// <returns></returns>
		internal bool MoveFloat(string ctrlId, int posX, int posY)
		{
			if( !_pdfDom.IsReady )
				return false;
			else
			{
				XmlElem ctrlXdn = _pdfDom.GetElem( "//ctrl[@id='" + ctrlId + "']" );
				if( ctrlXdn == null )
					return false;
				else
				{
					// 保存位置
					SetParame( ctrlXdn, "posX", posX.ToString() );
					SetParame( ctrlXdn, "posY", posY.ToString() );

					// 重新拿出 NameValueCollection 对象
					XmlElem pXdn = ctrlXdn.GetElem( "parames" );
					if( pXdn == null )
						return false;
					else
					{
						NameValueCollection pars = pXdn.ReadChildNodesCol( "parame", "name", "value" );
					
						// 重新拿出 NVC 对象处理到 CSS Style 的外层盒子样式
						string pbStyle;
						_ProcessPartBoxStyle( pars, out pbStyle );

						// 把外层盒子样式写进 XML
						_WritePartBoxStyle( ctrlXdn, pbStyle );

						// This repeats the Save that _WritePartBoxStyle already performs when it
						// succeeds, so the tree is saved even if that write fails.
						_pdfDom.Save();
						return true;
					}
				}
			}
		}

		/// <summary>
		/// The height string is stored as given, without the unit handling that _Value applies.
		/// </summary>
		public bool SetCaseHeight(string panelId, string height)
		{
			if( !_pdfDom.IsReady )
				return false;
			else
			{
				XmlElem cXdn = _pdfDom.GetElem( "//panel[@id='" + panelId + "']" );

				if( cXdn == null )
					return false;
				else if( !cXdn.SetAttr( "height", height ) )
					return false;
				else
				{
					_pdfDom.Save();
					return true;
				}
			}
		}
		#endregion

		#region ★移动中要实现的
		/// <summary>
		/// 调整控件的宽度和高度
		/// </summary>
		/// <param name="ctrlId">控件Id</param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <returns></returns>
		internal bool ResizeCtrl(string ctrlId, int width, int height)
		{
			// Every call throws.
			throw new Exception("The method or operation is not implemented.");
		}
		#endregion

        #region 私有成员
        // 页脚的查找正则式， 如果找到“<!--footRow_Start-->...(NG)...<!--footRow_End-->”这样的块
        // 那么用常理表达式“<!--footRow_Start-->...(OK)...<!--footRow_End-->”匹配，结果表示找到
		private static Regex footRowRg = new Regex( @"<!--footRow_Start-->[^\0]*<!--footRow_End-->", RegexOptions.IgnoreCase | RegexOptions.Compiled );
        // 定位标记查找正则式； 如果找到“<!--anyLoc-->”(NG)这样的块
        // 那么用常理表达式“<!--[-A-Za-z0-9_]+-->”(OK)匹配，结果表示找到
		private static Regex anyLocRg = new Regex( @"<!--[-A-Za-z0-9_]+-->", RegexOptions.Compiled );
        // 匹配，抓取数值，  -> 123.456   或者返回匹配的字符串
        private static Regex numberRg = new Regex( @"^\s*-?[0-9]+(\.[0-9]+)?\s*$", RegexOptions.Compiled );
		#endregion
	}
}
