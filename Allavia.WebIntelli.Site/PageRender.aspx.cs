using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Allavia.Quick;
using Allavia.WebIntelli.Common;
using Allavia.WebIntelli.Data;
using Allavia.WebIntelli.Site;
using System.Xml;

namespace Allavia.WebIntelli.Site
{
	public partial class PageRender : System.Web.UI.Page
	{
		private string _PageVirPath = "";
		private string _PdfFullPath = "";
		/// <summary>
		/// Set by Page_Load. It turns off access counting, adds the parent-frame notification
		/// script, and is passed to PartLoader.
		/// </summary>
		private bool _IsEditMode = false;
		private XmlDoc _PdfDom = null;

		protected void Page_Load( object sender , EventArgs e )
		{
			try
			{
				// The value is lowercased, so "Edit" and "PREVIEW" both switch to edit mode. A
				// null value leaves normal view mode.
				string mode = NowRequest.Get( "mode" );
				if( mode != null )
					mode = mode.ToLower();
				if( mode == "edit" || mode == "preview" )
					this._IsEditMode = true;

				this._PageVirPath = this.AppRelativeVirtualPath;

				// The definition path is the page's app-relative path plus ".define". For example,
				// "~/a/index.aspx" maps to the file for "~/a/index.aspx.define".
				this._PdfFullPath = Server.MapPath( this._PageVirPath + ".define" );
				this._PdfDom = new XmlDoc( this._PdfFullPath );
				// If the definition cannot be loaded, neither the head nor the body is built.
				if( this._PdfDom.IsReady == false )
					return;

				LoadHead();
				LoadBody();
			}
			catch( System.Exception err)
			{
				Todo.DebugOut( "[PageRender.Page_Load] 未知异常：" + err.Message );
			}
		} // Page_Load 结束


		/// <summary>
		/// 这个方法很重要
		/// 页面的 Head 不可以自定义，总会显示文档的标题到 head
		/// 文档定义文件的 pageData 节点下包含 head 的定制
		/// </summary>
		protected void LoadHead()
		{
			try
			{
					XmlElem dataRoot = this._PdfDom.GetElem( "//pageData" );

					if( dataRoot == null )
					{
						Todo.DebugOut( "[PageRender.LoadHead] 读取 pageData 节点出错，无法加载页面级信息!" );
						return;
					}
					Todo.DebugOut( "[PageRender.LoadHead] dataRoot=" + dataRoot );

					// Collects both reasons to write, the counter and the cache, so the file is
					// saved at most once per request.
					bool needSave = false;

					// 如果不是编辑模式就累计访问次数
					if( this._IsEditMode == false )
					{
						XmlElem accessCountNd = dataRoot.GetElem( "data[@name='accessCount']" );
						if( accessCountNd != null )
						{
							// Example: a stored value "41" is written back as "42".
							int intValue = Todo.ToInt32( accessCountNd[ "value" ] );
							intValue++;
							accessCountNd[ "value" ] = intValue.ToString();
							needSave = true;
						}
					}
					Todo.DebugOut( "[PageRender.LoadHead] needSave=" + needSave );

					// A missing headCache node or an empty CDATA triggers a rebuild. While the
					// cache holds text, that text is reused and _CreateHeadText is not called.
					string headText = _ReadHeadCache( dataRoot );
					if( headText == "" )
					{
						headText = this._CreateHeadText( dataRoot );
						bool wrtOk = this._WriteHeadCache( dataRoot , headText );
						if( wrtOk == true )
							needSave = true;
					}
					Todo.DebugOut( "[PageRender.LoadHead] headText="+ headText);
					// Runs after both updates so a single Save covers the counter and the new
					// cache.
					if( needSave == true )
						this._PdfDom.Save();

					try
					{
						// The head text is added as a literal control, so it goes into the head
						// exactly as built.
						LiteralControl ltrHead = new LiteralControl( headText );
						this.Page.Header.Controls.Add( ltrHead );
					}
					catch( System.Exception exc )
					{
						Todo.DebugOut( "[PageRender.LoadHead]  Create ltrHeadData Error: " + exc.Message );
					}
			}
			catch( System.Exception err )
			{
				Todo.DebugOut( "[PageRender.LoadHead]  未知异常：" + err.Message );
			}
		}

		/// <summary>
		/// 运行失败返回空字符串，运行成功输出 head 缓冲平面文本
		/// </summary>
		/// <param name="dataRoot"></param>
		/// <returns></returns>
		private string _ReadHeadCache( XmlElem dataRoot )
		{
			XmlElem cacheNd = dataRoot.GetElem( "headCache" );
			if( cacheNd == null )
				return "";

			return cacheNd.FirstCData;
		}

		private bool _WriteHeadCache( XmlElem dataRoot , string headText )
		{
			// A null here means there is no node to write into. The caller then does not mark the
			// cache for saving.
			XmlElem nd = dataRoot.GetElemSure( "headCache" );
			if( nd == null )
			{
				return false;
			}

			nd.FirstCData = headText;

			// 为了保险，返回成功后，外部需要调用 Save 保存 XmlDoc

			return true;
		}

		/// <summary>
		/// 输出 Head HTML 文本
		/// </summary>
		/// <param name="dataRoot"></param>
		/// <returns></returns>
		private string _CreateHeadText( XmlElem dataRoot )
		{
			// Maps each data child's name attribute to its value attribute. A null result makes
			// the whole head empty.
			NameValueCollection headDatas = dataRoot.ReadChildNodesCol( "data" , "name" , "value" );
			if( headDatas == null )
			{
				Todo.DebugOut( "[PageRender._CreateHeadText]  读取 pageData 数据集合 出错，无法加载页面级信息!" );
				return "";
			}
			
			StringBuilder headTextBuilder = new StringBuilder( 128 );

			// 1、title 
			string title = DataDo.Get( "title" , headDatas );
			// The title tag is written even when the title is empty.
			headTextBuilder.AppendLine( "<title>" + title + "</title>" );

			// 2、keywords
			string keywords = DataDo.Get( "keywords" , headDatas );
			if( keywords != "" )
				headTextBuilder.AppendLine( "<meta name=\"keywords\" content=\"" + keywords + "\">" );

			// 3、description
			string description = DataDo.Get( "description" , headDatas );
			if( description != "" )
				headTextBuilder.AppendLine( "<meta name=\"description\" content=\"" + description + "\">" );

			// 4、userFiles
			string userFiles = "css * ~/css/common.css | js * ~/js/common.js | ";
			XmlElem userFilesNd = dataRoot.GetElem( "userFiles" );
			if( userFilesNd != null )
				userFiles = userFilesNd.FirstCData;

			string[] resArray = userFiles.Split( '|' );
			foreach( string each in resArray )
			{
				string[] resPair = each.Split( '*' );
				// Example: "css * ~/css/common.css" splits into "css " and " ~/css/common.css",
				// which are trimmed to "css" and "~/css/common.css".
				if( resPair.Length != 2 )	
					continue;

				string resType = resPair[ 0 ].Trim().ToLower();
				string resPath = resPair[ 1 ].Trim();

				// Paths are resolved against this page's virtual path. Types other than js and css
				// produce no tag.
				resPath = MappingPath.ByAutoPage( resPath , this._PageVirPath );
				if( resType == "js" )
				{
					headTextBuilder.AppendLine( "<script src=\"" + resPath + "\" type=\"text/javascript\" ></script>" );
				}
				else if( resType == "css" )
				{
					headTextBuilder.AppendLine( "<link href=\"" + resPath + "\" rel=\"stylesheet\" rev=\"stylesheet\" type=\"text/css\" media=\"screen\" />" );
				}
			}

			// 5、body background
			string bodyBackgroundColor = DataDo.Get( "bodyBackgroundColor" , headDatas );
			string bodyBackgroundImage = DataDo.Get( "bodyBackgroundImage" , headDatas );
			string bodyBackgroundImageRepMode = DataDo.Get( "bodyBackgroundImageRepMode" , headDatas );
			bool bodyBackgroundAttachMode = DataDo.GetBool( "bodyBackgroundAttachMode" , headDatas );

			bodyBackgroundImage = MappingPath.ByAutoPage( bodyBackgroundImage , this._PageVirPath );
			string bodyStyle = "";

			// The color is stored without '#'. Example: color "ffffff", image x, mode "1" and
			// fixed attachment give "body{background: #ffffff url(x) repeat-x fixed;}".
			if( bodyBackgroundImage != "" || bodyBackgroundColor != "" )
			{
				bodyStyle = "body{background:";
				if( bodyBackgroundColor != "" )
					bodyStyle = bodyStyle + " #" + bodyBackgroundColor;
				if( bodyBackgroundImage != "" )
				{
					bodyStyle = bodyStyle + " url(" + bodyBackgroundImage + ") ";

					// Mode "0" and any unknown value both give no-repeat.
					switch( bodyBackgroundImageRepMode )
					{
						case "0":
							bodyStyle = bodyStyle + "no-repeat";
							break;
						case "1":
							bodyStyle = bodyStyle + "repeat-x";
							break;
						case "2":
							bodyStyle = bodyStyle + "repeat-y";
							break;
						case "3":
							bodyStyle = bodyStyle + "repeat";
							break;
						default:
							bodyStyle = bodyStyle + "no-repeat";
							break;
					}

					if( bodyBackgroundAttachMode == true )
						bodyStyle = bodyStyle + " fixed";
				}
				bodyStyle = bodyStyle + ";}";
			}
			if( bodyStyle != "" )
				headTextBuilder.AppendLine( "<style type=\"text/css\">" + bodyStyle + "</style>" );

			return headTextBuilder.ToString();
		}

		/// <summary>
		/// 加载 Html Body 内所有 panel 中所有 ctrl
		/// </summary>
		protected int LoadBody()
		{
			try
			{
				XmlNodeList panelNds = this._PdfDom.RootElem.GetNodes( "panel" );
				if( panelNds == null || panelNds.Count < 1 )
				{
					Todo.DebugOut( "[PageRender.LoadBody] 没有 Panel" );
					return -2;
				}
				PartLoader partLder = new PartLoader( this._PageVirPath , this , this._IsEditMode );
				

				Todo.DebugOut( "[PageRender.LoadBody] 共有" + panelNds.Count + "个 Panel，开始加载" );
				HtmlControl panelCtrl = null;
				string panelStyle = "";
				foreach( XmlNode oneNode in panelNds )
				{
					bool findGraphic = false;
					panelStyle = "";
					string panelid = XmlDo.GetAttr( "id" , oneNode );

					panelCtrl = null;
					try
					{
						// A control that is not an HtmlControl makes the cast throw. That is
						// caught and the panel is treated as not found.
						panelCtrl = (HtmlControl)(this.Page.FindControl( panelid ));
					}
					catch( System.Exception exc )
					{
						Todo.DebugOut( "PageRender 加载Panel'" + panelid + "'出现异常：" + exc.Message );
					}
					
					if( panelCtrl == null )
					{
						Todo.DebugOut( "[PageRender.LoadBody] 加载Panel控件'" + panelid + "'失败，原因未知，可能是 div 缺少 runat='server'。" );
						continue;
					}

					XmlNodeList partXmlList = oneNode.SelectNodes( "ctrl" );
					if( partXmlList != null && partXmlList.Count > 0 )
					{
						Todo.DebugOut( "[PageRender.LoadBody]  Panel'" + panelid + "'中有" + partXmlList.Count + "个部件，开始加载" );
						foreach( XmlNode ctrlXmlNode in partXmlList )
						{
							int bottom;
							bool isGraphic;
							partLder.Load( new XmlElem( ctrlXmlNode ) , panelCtrl , out bottom , out isGraphic );
							// One graphic part is enough to make the whole panel
							// position:relative.
							if( isGraphic == true )
								findGraphic = true;
						}
					}

					// 如果发现这个 panel 里有部件要求的浮动定位，马上加入样式
					if( findGraphic == true )
						panelStyle = "position:relative; ";

					// 根据 XML 里面写的 Height 属性，写一个 Height 样式到 Div标记
					string height = XmlDo.GetAttr( "height" , oneNode );
					// The attribute text is used as is. For example, "300px" becomes
					// "height:300px; ".
					if( height != "" )
						panelStyle = panelStyle + "height:" + height + "; ";

					if( panelStyle != "" )
						panelCtrl.Attributes.Add( "style" , panelStyle );
				}

				// 在 DOM 最后完成的地方，嵌入一段脚本来调用父页面的事件处理函数，通知这个事件。
				if( this._IsEditMode == true && panelCtrl != null )
				{
					Literal ltrScript = new Literal();
					// The try/catch keeps the page working when it is opened outside a parent
					// frame.
					ltrScript.Text = "<script defer>try{window.parent._PageFrame_DomLoaded();}catch(e){;}</script>";
					panelCtrl.Controls.Add( ltrScript );
				}
				Todo.DebugOut( "[PageRender.LoadBody]  所有 Panel 加载完成" );
				return 0;
			}
			catch( System.Exception err )
			{
				Todo.DebugOut( "[PageRender.LoadBody]  未知异常：" + err.Message );
				return -1;
			}
		}
		
	}// End class PageRender
}
