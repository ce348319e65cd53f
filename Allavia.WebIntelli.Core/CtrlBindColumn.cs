/*
 * Binds a part control to a virtual data set by loading the part's virtual-column XML into PartDom
 * through a PdfAccess, and the chosen data set's column XML into ContDom through the site's
 * CsdfAccess. The constructor reaches readiness in stages and returns early at the first missing
 * piece, so _isReady and _isBindReady must be checked before use, and the public methods throw
 * InnerAppExp when they are false. BindColumn and BindField pair part fields with data-set fields
 * by writing matching "bind" attributes on both sides. MatchTable rebuilds the data-set side from
 * the part side and reports the pairing as a table. SaveBind writes only the PartDom root back
 * through the PdfAccess.
 */
using System;
using System.Data;
using System.Collections.Specialized;
using System.Xml;

using Allavia.Quick;
using Allavia.WebIntelli.Common;

namespace Allavia.WebIntelli.Core
{
	/// <summary>
	/// 虚拟字段数据集的创建，虚拟字段与虚拟数据容器设置绑定
	/// </summary>
	public class CtrlBindColumn : GenericBaseClass
	{
		/// <summary>
		/// Set only after PartDom has loaded and has a fields node; SaveBind uses it as the key
		/// when writing the XML back.
		/// </summary>
		private	string	_ctrlId;
		private	string	_bindColumnName;
		private ColumnManage _columns;
		private CsdfAccess _csdfAccess;	//虚拟数据容器对象访问对象
		private PdfAccess _pdfAccess;	//部分对象访问对象

		/// <summary>
		/// PartDom holds the part's own virtual-column XML; ContDom holds the bound data set's XML
		/// and is replaced on each successful LoadVirtualCSDF call.
		/// </summary>
		private Quick.XmlDoc PartDom=new XmlDoc();
		private Quick.XmlDoc ContDom=new XmlDoc();
		/// <summary>
		/// partFields is the first "fields" element found in PartDom, and partColumn is its parent,
		/// whose "bind" attribute names the bound data set; contFields and contColumn are the same
		/// pair inside ContDom.
		/// </summary>
		private XmlNode partFields=null;
		private XmlNode contFields=null;
		private XmlNode partColumn=null;
		private XmlNode contColumn=null;

		/// <summary>
		/// 部件名
		/// </summary>
		public string PartName
		{ get {return _partName;} }

		/// <summary>
		/// 部件标题
		/// </summary>
		public string PartTitle
		{ get {return _partTitle;} }

		/// <summary>
		/// 映射虚拟 数据集名
		/// </summary>
		public string ColumnName
		{ get {return _bindColumnName;} }

		/// <summary>
		/// 绑定映射虚拟 数据集
		/// </summary>
		public bool IsBindReady
		{ get {return _isBindReady;} }

		/// <summary>
		/// 虚拟数据集的标题
		/// 注意：必须先判断 IsBindReady == true 之后，引用此属性才是有效的
		/// </summary>
		public string VirColumnTitle
		{ get {return _virColumnTitle;} }

		/// <summary>
		/// Keeps the last table produced by MatchTable.
		/// </summary>
		private DataTable FieldsTable=null;
		private string _partName="";
		private string _partTitle="";
		private bool _isBindReady=false;
		private string _virColumnTitle="";

		/// <summary>
		/// CtrlBindColumn构造函数
		/// </summary>
		/// <param name="ws">网站节点对象</param>
		/// <param name="pagePath">部件模版文件的相对路径</param>
		/// <param name="ctrlId">部件控件的ID</param>
		public CtrlBindColumn(WebSite ws,string pagePath, string ctrlId)
		{
			//ws为NULL
			if ( ws == null )
			{
				//出错
				return;
			}

			//创建_pdfAccess实例对象
			//通过表达式ws.Files[pagePath].PdfAccess可能出错
			//是因pagePath写的不正确
			try
			{
				// Any exception from this lookup, for example a pagePath the file list cannot
				// resolve, is logged and leaves the object not ready.
				_pdfAccess=ws.Files[pagePath].PdfAccess;
			}
			catch(Exception e)
			{
				Todo.DebugOut("[CtrlBindColumn] 获取_pdfAccess 出现异常："+e.Message);
				return;
			}

			//查询不到_pdf_dom,返回
			if(	_pdfAccess == null || !_pdfAccess.IsReady )
				return;

			
			//通过WebSite对象找出ColumnManager对象
			_columns=ws.Columns;
			// Each early return leaves _isReady unchanged, so later calls to NewColumn, BindColumn
			// and the other public methods throw their not-ready exception.
			if( _columns == null)
				return;

			//得到CSdfAccess类对象
			_csdfAccess=_columns.CsAccess;
			if( _csdfAccess == null || !_csdfAccess.IsReady )
				return;

			
			//读取
			_pdfAccess.GetPartName(ctrlId, out _partName, out _partTitle);

			// The XML is read by control id; if it does not parse, PartDom is not ready and
			// construction stops here.
			string virColumnXml = _pdfAccess.ReadVirColumnXml(ctrlId);
			//装载数据
			//得到 _virColumnTitle;partFields
			//得到 partColumn

			PartDom.LoadXml(virColumnXml);
			if( ! PartDom.IsReady )
				return;
			// The title comes from the root element's "title" attribute, so VirColumnTitle can be
			// read even when no data set is bound.
			_virColumnTitle = PartDom.RootElem["title"];
		
			//得到partFields 字段节点列表
			partFields=PartDom.GetElem("//fields");
			if( partFields == null )
				return;
			// The parent of the fields node is the element that carries the data-set "bind"
			// attribute.
			partColumn=partFields.ParentNode;


			//到此步isReady为true
			_ctrlId=ctrlId;
			// From here the object is usable for NewColumn and BindColumn even if no data set is
			// bound yet; binding is tracked separately by _isBindReady.
			_isReady=true;

			// An empty "bind" attribute means the part is not bound, so IsBindReady stays false
			// and ColumnPath returns "".
			string colName=Quick.XmlDo.GetAttr("bind",partColumn);
			if(colName == "")
				return;
			//加载合适数据集的内容，并进行绑定
			if( LoadVirtualCSDF( colName ) )
			{
				// Both values are set only when the bound data set can actually be loaded, so a
				// stale name in the part XML leaves the part unbound.
				_isBindReady=true;
				_bindColumnName=colName;
			}

		}


		/// <summary>
		/// 通过colname加载数据集容器，并对字段容器和合同数据集相对应的字段容器建立关联关系(元素节点属性标识出来)
		/// </summary>
		/// <param name="colName">要绑定的虚拟数据集名字</param>
		internal bool LoadVirtualCSDF(string colName)
		{
			string	virCsdfXml;
			// Reads the column XML by name and selects its fields container; for colName "orders"
			// the XPath is //column[@name='orders']/fields. Returns false if the XML does not load
			// or has no such node.
			virCsdfXml = _csdfAccess.ReadColumnXml(colName);
			ContDom.LoadXml( virCsdfXml );
			if( ! ContDom.IsReady )
				return false;

			XmlNode fs;
			fs=ContDom.GetElem("//column[@name='"+colName+"']/fields");
			if( fs == null )
				return false;

			contFields=fs;
			contColumn=fs.ParentNode;
			return true;
		}

		/// <summary>
		/// 得到绑定数据集所在的数据文件(.csdf)的位置,如果没有绑定数据集,则返回空字串
		/// </summary>
		public string ColumnPath
		{
			get
			{
				// Returns "" in three cases: the object is not ready, no data set is bound, or the
				// CSDF reports no path for the bound name.
				if(    ! _isReady || ! _isBindReady 
					|| _bindColumnName == "" )
					return "";

				string	urlAbsPath;
				urlAbsPath=_csdfAccess.GetColumnPath(_bindColumnName);
				//数据集已经失踪
				if(urlAbsPath == "")
					return "";

				return urlAbsPath;
			}
		}



		/// <summary>
		/// 创建新数据集
		/// </summary>
		/// <param name="colSet">数据集放置地点(string)</param>
		/// <param name="newName">新数据集的名字(string)</param>
		/// <param name="newTitle">新数据集的标题(string)</param>
		/// <returns>string</returns>
		/// <exception cref="InnerAppExp">出现错误时报此异常</exception>
		public string NewColumn(string colSet,string newName,string newTitle)
		{
			// Requires a ready part DOM and a ready CSDF accessor; empty set, name or title
			// arguments are rejected with code -1051.
			if( ! _isReady || ! PartDom.IsReady || ! _csdfAccess.IsReady )
				throw new InnerAppExp("PartBindColumn.NewColumn","类状态未就绪(XMl Dom 未就绪)",-1001);
			//断言: IsReady=true, CsAccess.IsReady = true

			if( colSet == "" || newName == "" || newTitle== "" )
				throw new InnerAppExp("PartBindColumn.NewColumn","输入参数错误",-1051);

			try
			{
				string	xFieldCheckTitle;
				xFieldCheckTitle="//column[@title='" + newTitle + "']";
				XmlElem xFieldCheck;
				xFieldCheck=null;
				int i;
				string colSeleXPath;
				for( i=0; i<21; i++)
				{
					//数据集名字检查
					colSeleXPath="//column[@name='" + newName + "']";
					xFieldCheck=_csdfAccess.GetColumn("", colSeleXPath);
					if( xFieldCheck == null)			//可以创建
						break;

					//有重复的
					newName=Todo.AdjustName(newName);	//调整名字
				}

				string sNewCol="";		//局部存放最后创建成功的名字
				//调用_columns(ColumnManage)创建数据集
				Column nCol=_columns.CreateColumn( colSet,newName,newTitle );
				
				// A null result from CreateColumn is reported as an empty string rather than an
				// exception.
				if( nCol == null )	//不能创建
					return "";
				
				sNewCol=newName;

				//创建字段
				//取得字段集合
				XmlNode fs;
				fs=PartDom.GetElem("//fields");

				StringDictionary attrs=new StringDictionary();
				string tType, tIsSys;

				string fType, fName, fTitle;

				// Copies every part field into the new data set except those whose type is marked
				// isSys="true" in the shared field-type table.
				foreach( XmlNode pField in fs.ChildNodes )
				{
					//检查字段类型，如果是系统字段，则不用创建
					tType = Quick.XmlDo.GetAttr("type", pField);
					tIsSys=Allavia.WebIntelli.Common.Common.GetFieldTypeAttr(tType,"isSys");
					if(tIsSys == "true")
						continue;

					// The dictionary is reused across fields, and StringDictionary.Add throws on a
					// key that already exists, so it must be cleared on each pass.
					attrs.Clear();

					fType=Quick.XmlDo.GetAttr("type",pField);

					fName=Quick.XmlDo.GetAttr("name",pField);
					fTitle=Quick.XmlDo.GetAttr("title",pField);
					
					attrs.Add("type",fType);
					attrs.Add("name",fName);
					attrs.Add("title",fTitle);
					// New fields are always visible and not hidden, with an empty filespath; type,
					// name, title and notNull are copied from the part field.
					attrs.Add("visible","always");
					attrs.Add("hidden","false");
					attrs.Add("notNull",Quick.XmlDo.GetAttr("notNull",pField));
					attrs.Add("filespath","");

					_csdfAccess.CreateField(sNewCol,attrs);

				}
				// May differ from the requested name when duplicates forced an adjustment, so
				// callers should use this return value.
				return newName;
			}
			catch(Exception err)
			{
				// Any failure, including one after the column was already created, is rewrapped
				// with code -1002.
				throw new InnerAppExp("CtrlBindColumn.NewColumn",err,-1002);
			}
		}




		/// <summary>
		/// 在 DOm 树的字段容器增加字段
		/// </summary>
		/// <param name="fieldName">字段名</param>
		public void AppendField(string fieldName)
		{
		}

		/// <summary>
		/// 保存辨别与虚拟数据集的关系
		/// </summary>
		public void SaveBind()
		{
			// Serializes the whole PartDom root under _ctrlId; bind attributes written into
			// ContDom are not saved by this call.
			if( ! _isReady || ! PartDom.IsReady )
				throw new InnerAppExp("PartBindColumn.SaveBind","PartDom 未就绪!",-1001);
		
			string virColXml;
			virColXml = PartDom.RootElem.OuterXml;

			if( ! _pdfAccess.WriteVirColumnXml(_ctrlId,virColXml) )
				throw new InnerAppExp("PartBindColumn.SaveBind","PartDom 保存出错",-1091);
		}

		/// <summary>
		/// 新增绑定数据集的字段
		/// </summary>
		/// <param name="attrs">JsMap 要新绑定数据集字段属性</param>
		/// <returns></returns>
		public bool CreateField(StringDictionary attrs)
		{
			//因为在 CsdfAccess._CreateField中首先判断状态和按照_bindColumnName存取的，
			//所以可以保证参数时合法的
			return _csdfAccess.CreateField(_bindColumnName,attrs);
		}

		/// <summary>
		/// Returns the created field's name or "" on failure; on success ContDom is reloaded so
		/// that contFields includes the new field.
		/// </summary>
		public string CreateField(StringDictionary attrs,bool tryCreate)
		{
			string fName=_csdfAccess.CreateField(_bindColumnName,attrs,tryCreate);
			if(fName != "")
			{
				LoadVirtualCSDF(_bindColumnName);
			}
			return fName;
		}

		/// <summary>
		/// 绑定数据集，并加载
		/// </summary>
		/// <param name="columnName">要绑定虚拟数据集的名字</param>
		public void BindColumn(string columnName)
		{
			// BindColumn loads the data set first and throws -1081 if it cannot, before any part
			// field is changed.
			if( ! _isReady || ! PartDom.IsReady )
				throw new InnerAppExp("PartBindColumn.BindColumn","类状态未就绪(XMl Dom 未就绪)",-1001);
			
			if(columnName == "")
				throw new InnerAppExp("PartBindColumn.BindColumn","columnName不合法",-1081);
			//绑定数据集

			//(1)根据列表加载数据集，加载不了则不绑定
			if( ! LoadVirtualCSDF( columnName ) )
				throw new InnerAppExp("PartBindColumn.BindColumn","数据集加载失败",-1081);

			try
			{
				XmlNode	parentField;
				parentField=null;

				string	pfName,pfType;
				string	otherFieldName;	//另一个容器的字段属性
				string	isSys;

				//对部件字段容器的字段描述进行遍历
				foreach( XmlNode partField in partFields.ChildNodes)
				{
					pfName=Quick.XmlDo.GetAttr("name",partField);
					pfType=Quick.XmlDo.GetAttr("type",partField);

					//取掉原有设置，设绑定数据集
					//去掉部件原有的对数据集关联的设置
					Quick.XmlDo.SetAttr("bind",columnName,partField);

					//先查与系统字段的匹配
					isSys=Allavia.WebIntelli.Common.Common.GetFieldTypeAttr(pfType,"isSys");
					// A system field is matched by type alone against the first data-set field of
					// that type; if none is found, it falls through to the name-and-type match.
					if(isSys == "true")
					{
						parentField=contFields.SelectSingleNode("field[@type='"+pfType+"']");
						if( parentField != null )
						{
							otherFieldName=Quick.XmlDo.GetAttr("name",parentField);

							Quick.XmlDo.SetAttr("bind",pfName,parentField);
							Quick.XmlDo.SetAttr("bind",otherFieldName,partField);
							continue;
						}
					}

					//再查同名映射
					parentField
						=contFields.SelectSingleNode(
						"field[@name='"+pfName+"' and @type='"+pfType+"']");



					// For a name-and-type match, both sides bind to the same name, since the names
					// are equal.
					if(parentField != null)
					{
						Quick.XmlDo.SetAttr("bind",pfName,partField);
						Quick.XmlDo.SetAttr("bind",pfName,parentField);
						//找到，直接下一个
						continue;
					}


				}


				//设置到'部件控件的绑定'元素的bind属性
				Quick.XmlDo.SetAttr("bind",columnName,partColumn);

				//遍历完后，就保存
				SaveBind();
				//开放状态
				_bindColumnName=columnName;
				// These flags change only after SaveBind returns; if it throws, the catch rewraps
				// the error as -1002 and the previous binding state remains.
				_isBindReady=true;
			}
			catch(Exception err)
			{
				throw new InnerAppExp("PartBindColumn.BindColumn","未知异常: "+err.Message,-1002);
			}

		}


		/// <summary>
		/// 手工绑定字段
		/// </summary>
		/// <param name="pName">绑定方(部件字段)</param>
		/// <param name="pType">绑定方(部件字段类型)</param>
		/// <param name="cName">被绑定方(数据集字段)</param>
		/// <param name="cType">被绑定方(数据集字段类型)</param>
		/// <returns></returns>
		public bool BindField(string pName,string pType,string cName,string cType)
		{
			// Needs an existing binding; the two types must match exactly after trimming,
			// otherwise code -1074 is thrown.
			if( ! _isReady || ! _isBindReady )
				throw new InnerAppExp("PartBindColumn.BindField","类状态未就绪",-1001);
			
			if(contFields == null || contFields.ChildNodes == null
				|| partFields == null || partFields.ChildNodes == null)
				throw new InnerAppExp("PartBindColumn.BindField","字段节点或字段容器节点异常",-1071);
			
			pName=pName.Trim();
			pType=pType.Trim();
			cName=cName.Trim();
			cType=cType.Trim();
			
			if(pName==""||pType==""||cName==""||cType=="")
				throw new InnerAppExp("PartBindColumn.BindField","输入参数错误",-1072);

			
			//检查类型是否相兼容
			if(pType != cType)
				throw new InnerAppExp("PartBindColumn.BindField","类型不一致，不能绑定",-1074);

			try
			{
				//找绑定目标字段的父节点(数据集中的节点)
				//找要指定绑定源的父节点(部件中的节点)
				XmlNode parentField, parentField2;
				
				// Both fields are found by name only; type equality was checked on the arguments,
				// not on the nodes.
				parentField=contFields.SelectSingleNode("field[@name='" + cName + "']");
				parentField2=partFields.SelectSingleNode("field[@name='" + pName + "']");
				//从已有中选择一个字段源绑定
				if(parentField == null || parentField2 == null)
					throw new InnerAppExp("提供字段节点或要求字段节点错误",-1073);

				//先检查被绑定方是否已经有绑定方，如果有，把它设为空
				string	_tmpName;
				// Keeps the pairing one-to-one: if data field "amount" is bound to part field
				// "total", binding "price" to "amount" first clears total's bind.
				_tmpName=Quick.XmlDo.GetAttr("bind",parentField);
				if(_tmpName != "")
				{
					XmlNode	_tmpField;
					_tmpField=partFields.SelectSingleNode("field[@name='"+_tmpName+"']");
					Quick.XmlDo.SetAttr("bind","",_tmpField);
				}
				
				//检查绑定方是否已经有对应方，如果有，则把它设为空
				_tmpName=Quick.XmlDo.GetAttr("bind",parentField2);
				if(_tmpName != "")
				{
					XmlNode	_tmpField;
					_tmpField=contFields.SelectSingleNode("field[@name='"+_tmpName+"']");
					Quick.XmlDo.SetAttr("bind","",_tmpField);
				}

				
				// Both directions are written before saving, so each side names the other.
				Quick.XmlDo.SetAttr("bind",cName,parentField2);
				Quick.XmlDo.SetAttr("bind",pName,parentField);

				//改完立即保存
				SaveBind();
				return true;
			}
			catch(Exception err)
			{
				throw new InnerAppExp("PartBindColumn.BindField","未知异常: "+err.Message,-1002);
			}
		}


		/// <summary>
		/// 返回一个表格,列有4列: pShow,pCtrl,cShow,cCtrl
		/// 分别代表: 部件字段名,控件名,绑定数据集字段名,控件名
		/// </summary>
		/// <returns></returns>
		public DataTable MatchTable()
		{
			if( ! _isReady || ! _isBindReady )
				throw new InnerAppExp("PartBindColumn.MatchTable","类状态未就绪",-1001);
			
			if(contFields == null || contFields.ChildNodes == null
				|| partFields == null || partFields.ChildNodes == null)
				throw new InnerAppExp("PartBindColumn.MatchTable","字段节点或字段容器节点异常",-1061);


			//创建一个数据集，准备返回
			DataTable dt;
			try
			{
				dt=new DataTable();
				//pShow,pCtrl,cShow,cCtrl
				dt.Columns.Add(new DataColumn("pShow",typeof(string)));
				dt.Columns.Add(new DataColumn("pCtrl",typeof(string)));
				dt.Columns.Add(new DataColumn("cShow",typeof(string)));
				dt.Columns.Add(new DataColumn("cCtrl",typeof(string)));
			}
			catch(Exception err)
			{
				throw new InnerAppExp("PartBindColumn.MatchTable","创建数据表出错："+err.Message,-1062);
			}
			
			//对数据集容器的字段遍历取消关联标识
			XmlNode csFieldsNode;
			// Clears every data-set bind and then rebuilds them from the part side, so the part's
			// bind attributes are the source of truth here.
			foreach(object node in contFields.ChildNodes)
			{
				csFieldsNode=(XmlNode)node;
				Quick.XmlDo.SetAttr("bind","",csFieldsNode);
			}
			
			//对部件容器的字段进行遍历
			try
			{
				XmlNode	partFieldsNode;
				string	partFieldName,partFieldType,partFieldTitle;
				string	csFieldName,csFieldType, csFieldTitle;
				string	csName;
				DataRow	newRow;
				XmlNodeList xnl;

				foreach( XmlNode pfn in partFields.ChildNodes )
				{
					partFieldsNode=pfn;
					partFieldName=Quick.XmlDo.GetAttr("name",partFieldsNode);
					partFieldType=Quick.XmlDo.GetAttr("type",partFieldsNode);
					partFieldTitle=Quick.XmlDo.GetAttr("title",partFieldsNode);
					// Holds the data-set field name this part field is bound to, or the column
					// name left by BindColumn when it found no match.
					csName=Quick.XmlDo.GetAttr("bind",partFieldsNode);

					//加新行
					newRow=dt.NewRow();

					newRow["pShow"]=GetFieldShowStr(partFieldName,partFieldTitle,partFieldType);
					newRow["pCtrl"]=GetFieldCtrlStr(partFieldName,partFieldTitle,partFieldType);


					//验证并重新建立指向数据集字段的关系
					csFieldsNode=contFields.SelectSingleNode(
						"field[@name='"+csName+"' and @type='"+partFieldType+"']");



					// The lookup requires both the bound name and the part field's type, so an
					// entry with a different type leaves cShow and cCtrl empty.
					if(csFieldsNode != null)
					{
						csFieldName=Quick.XmlDo.GetAttr("name",csFieldsNode);
						csFieldType=Quick.XmlDo.GetAttr("type",csFieldsNode);
						csFieldTitle=Quick.XmlDo.GetAttr("title",csFieldsNode);

						Quick.XmlDo.SetAttr("bind",partFieldName,csFieldsNode);

						newRow["cShow"]=GetFieldShowStr(csFieldName,csFieldTitle,csFieldType);
						newRow["cCtrl"]=GetFieldCtrlStr(csFieldName,csFieldTitle,csFieldType);
						//找到，直接下一个
					}
					else
					{
						//没找到
						newRow["cShow"]="";
						newRow["cCtrl"]="";
						//没找到，直接下一个
					}
					dt.Rows.Add(newRow);
				}
				
				//遍历完部件的，还要看看数据集有没有孤立字段,将孤立的字段顺序追加到末尾
				xnl = contFields.SelectNodes("field[@bind='']");
				
				// Data-set fields not claimed in the first pass still have bind="" and are
				// appended with empty part columns; sys_hidden is never listed.
				foreach(object cfn in xnl)
				{
					csFieldsNode=(XmlNode)cfn;
					csFieldName = Quick.XmlDo.GetAttr("name", csFieldsNode);
					//系统隐藏字段sys_hidden为孤立字段时，直接跳过，不让其显示.
					if(csFieldName == "sys_hidden")
						continue;
					csFieldType = Quick.XmlDo.GetAttr("type", csFieldsNode);
					csFieldTitle = Quick.XmlDo.GetAttr("title", csFieldsNode);

					newRow = dt.NewRow();
					newRow["cShow"] = GetFieldShowStr(csFieldName, csFieldTitle, csFieldType);
					newRow["cCtrl"] = GetFieldCtrlStr(csFieldName, csFieldTitle, csFieldType);
					newRow["pShow"] = "";
					newRow["pCtrl"] = "";
					dt.Rows.Add(newRow);
				}
				
				FieldsTable=dt;
				return dt;
			}
			catch(Exception err)
			{
				throw new InnerAppExp("PartBindColumn.MatchTable","未知异常: "+err.Message,-1002);
			}
		}
		
		//得到字段的显示字符串:  类型有title属性时显示类型标题，否则显示类型名
		//格式: 字段标题 [类型: 类型名称]
		private string GetFieldShowStr(string name, string title, string type)
		{
			// Uses the field type's title when one is defined, otherwise the raw type; for
			// example, title "Amount" with type "money" and type title "Money" gives "Amount [类型:
			// Money]".
			string tTitle = Allavia.WebIntelli.Common.Common.GetFieldTypeAttr(type, "title");
			if(tTitle == "")
				return title+" [类型: "+type+"]";
			else return title+" [类型: "+tTitle+"]";
		}
		
		/// <summary>
		/// 为下拉框列表准备的字段名称格式
		/// 格式: 字段名;字段类型;字段标题
		/// </summary>
		/// <param name="name"></param>
		/// <param name="title"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		private string GetFieldCtrlStr(string name, string title, string type)
		{
			// For name "amount", type "money" and title "Amount", the result is
			// "amount;money;Amount".
			return name+";"+type+";"+title;
		}
		
	}
}
