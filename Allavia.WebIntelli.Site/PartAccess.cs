/*
 * Gives a part's user control read and write access to its own ctrl element in the page
 * definition. The constructor takes the page path from hfPagePath, which AppendPart sets, or else
 * from the hosting page. It loads that ".define" file, finds the ctrl whose id equals the
 * control's ID, and reads settings and parames into ValueCol wrappers. IsReady becomes true only
 * when all of these steps succeed. The GetSetting methods read values, and ApplyModify writes
 * changed settings back and saves the file.
 */
using System.Collections.Specialized;
using System.Xml;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text.RegularExpressions;
using Allavia.Quick;
using Allavia.WebIntelli.Common;

namespace Allavia.WebIntelli.Site
{
	/// <summary>
	/// 部件设置访问器。
	/// </summary>
	public class PartAccess
	{

		public ValueCol Settings
		{
			get { return this._settings_vc; }
		}

		public ValueCol Parames
		{
			get { return this._parames; }
		}

		public ValueCol PageDatas
		{
			get { return this._pageData; }
		}

		/// <summary>
		/// 部件在页面中的标识。
		/// </summary>
		public string CtrlId
		{
			get{ return this._ctrlId; }
		}

		public string PartName
		{
			get{ return this._partName; }
		}

		public string PageVirPath
		{
			get{ return this._pageVirPath; }
		}

		public bool IsReady
		{
			get{ return this._isReady; }
		}


		/// <summary>
		/// Setting names such as "__visible" match, so their values are blanked. "_x" and "__a-b"
		/// do not match.
		/// </summary>
		private static Regex sysSettingReg = new Regex( "^__[a-zA-Z0-9]+$" , RegexOptions.Compiled );
		private UserControl _uc = null;
		private Page _page = null;
		/// <summary>
		/// Each instance loads and saves its own XmlDoc of the definition.
		/// </summary>
		private XmlDoc _pdfDom = new XmlDoc();
		private XmlElem _ctrlNd = null;
		private ValueCol _settings_vc = null;
		private ValueCol _parames = null;
		private ValueCol _pageData;
		private string _ctrlId = "";
		private string _partName = "";
		private string _pageVirPath = "";
		private string _pdfFullPath = "";
		private bool _isReady = false;
		private string _pageRelPath = "";
		/// <summary>
		/// Plain copy of the settings that GetSetting prefers. It stays null when reading fails,
		/// and GetSetting then queries the XML directly.
		/// </summary>
		NameValueCollection _settings = null;

		public PartAccess( UserControl partSelf )
		{
			if( partSelf == null )
				return;
			if( partSelf.Page == null )
				return;

			_uc = partSelf;
			_page = _uc.Page;

			try
			{
				// 从 hfPagePath 中获得擦看页路径
				HiddenField hf = (HiddenField)_page.FindControl( "hfPagePath" );
				if( hf != null )
				{
					_pageVirPath = hf.Value.Trim();
					FileDo.RegularPath( ref _pageVirPath , false );
				}
			}
			catch( System.Exception )
			{
				// 这里有可能是由于访问 UserControl 的 Control 出错
			}

			// Covers the case where there is no hidden field or it is empty, such as a part
			// rendered by PageRender on its own page.
			if( _pageVirPath == "" )
				_pageVirPath = _page.AppRelativeVirtualPath;

			_pdfFullPath = _page.Server.MapPath( _pageVirPath + ".define" );

			_pdfDom.Load( _pdfFullPath );
			if( _pdfDom.IsReady == false )
				return;

			_ctrlId = _uc.ID;
			if( _ctrlId == "" )
				return;
			// The control's ID must equal the ctrl element's id attribute.
			_ctrlNd = _pdfDom.GetElem( "//ctrl[@id=" + _XPathLiteral( _ctrlId ) + "]" );

			// 如果发现自己没有访问自己对应的节点，PartAccess 就不能工作。
			if( _ctrlNd == null )
				return;

			_partName = _ctrlNd["name"];

			_settings = _ReadSettings();
			// Only the side effect is used: it fills _parames, which stays null when there is no
			// parames node.
			_ReadParames();

			_isReady = true;
		}

		private NameValueCollection _ReadParames()
		{
			if( _ctrlNd == null )
				return null;
			try
			{
				XmlElem paramesRoot = _ctrlNd.GetElem( "parames" );
				if( paramesRoot == null )
					return null;

				NameValueCollection pms = paramesRoot.ReadChildNodesCol( "parame" , "name" , "value" );
				_parames = new ValueCol( pms );
				return pms;
			}
			catch( System.Exception err )
			{
				Todo.DebugOut( "[PartAccess._ReadParames]  未知异常：" + err.Message );
			}
			return null;
		}

		private NameValueCollection _ReadSettings()
		{
			if( _ctrlNd == null )
				return null;

			try
			{
				NameValueCollection settingTmpList = new NameValueCollection();

				XmlNodeList setXmlNDList = _ctrlNd.GetNodes( "settings/setting" );

				foreach( XmlNode oneSetNd in setXmlNDList )
				{
					string setNameStr = XmlDo.GetAttr( "name" , oneSetNd );
					// The indexer replaces the value, so if a name appears twice the later setting
					// wins.
					settingTmpList[ setNameStr ] = _GetSettingValue( new XmlElem( oneSetNd ) );
				}
				this._settings_vc = new ValueCol( settingTmpList );

				return settingTmpList;
			}
			catch( System.Exception err )
			{
				Todo.DebugOut( "[PartAccess._ReadSettings]  未知异常：" + err.Message );
			}
			return null;
		}

		private string _GetSettingValue( XmlElem setXdn )
		{
			string settingName = setXdn["name"];
			if( sysSettingReg.IsMatch( settingName ) )
				return "";

			string valType = setXdn["type"];
			string setValue = "";

			// 如果是带有格式的文本块，值在 CDATA 里面
			if( valType == "TextBlock" || valType == "HyperText" )
				setValue = setXdn.FirstCData;
			else // 标准情况下，值直接写在 value 里面
				setValue = setXdn["value"];

			if( valType == "ResPath" )
			{
				// Matching is case-insensitive. "virpath" returns the value untouched, and any
				// other mode maps it against the page path. _pageRelPath is shared across calls by
				// ref.
				string resPathMode = setXdn["mode"].ToLower();
				if( resPathMode == "virpath" )
					return setValue;
				return MappingPath.ByAutoPage( setValue , _pageVirPath , ref _pageRelPath );
			}

			return setValue;

		}

		public int GetPageAccessCount()
		{
			// Reads the counter that PageRender increments, as it stood when this instance loaded
			// the file.
			XmlElem pageDataRootNd = _pdfDom.GetElem( "//pageData/data[@name='accessCount']" );
			if( pageDataRootNd == null )
				return 0;
			return Todo.ToInt32( pageDataRootNd["value"] );
		}


		/// <summary>
		/// 只要看看 Settings 集合有没有被修改，修改过就写盘，
		/// 否则就什么也不用干。
		/// </summary>
		public bool ApplyModify()
		{
			// Returns true when nothing changed. Returns false when there are no settings or the
			// write fails.
			if( _settings_vc == null )
				return false;
			if( _settings_vc.IsModified )
			{
				return _WriteSettings( _settings_vc.NeedWriteData );
			}
			return true;
		}

		private bool _WriteSettings( NameValueCollection nvCol )
		{
			if( _isReady == false || _ctrlNd == null || nvCol == null )
				return false;
			try
			{
				XmlElem setRootNd = _ctrlNd.GetElem( "settings" );
				if( setRootNd == null )
					return false;

				// The file is saved only when the collection was actually written into the
				// settings node.
				bool writed = setRootNd.WriteChildNodesCol( "setting" , "name" , "value" , nvCol );
				if( writed == true )
				{
					_pdfDom.Save();
					return true;
				}
				return false;
			}
			catch( System.Exception err )
			{
				Todo.DebugOut( "[PartAccess._WriteSettings]  未知异常：" + err.Message );
			}
			return false;
		}

		public string GetSetting( string settingName )
		{
			if( _isReady == false )
				return "";

			// 优先从已经读入内存的 Settings 里面找
			if( _settings != null )
				return DataDo.Get( settingName , _settings );
			else
			{
				if( _ctrlNd == null )
					return "";
				XmlElem settingNd = _ctrlNd.GetElem( "settings/setting[@name=" + _XPathLiteral( settingName ) + "]" );
				if( settingNd == null )
				{
					Todo.DebugOut( "PartAccess.GetSetting 没有找到" + settingName + "设置项节点" );
					return "";
				}
				return _GetSettingValue( settingNd );
			}
		}

		public bool GetSettingBool( string settingName )
		{
			return Todo.ToBool( GetSetting( settingName ) );
		}

		public bool GetSettingBool( string settingName , bool defaultValue )
		{
			return Todo.ToBool( GetSetting( settingName ) , defaultValue );
		}

		public int GetSettingInt( string settingName )
		{
			return Todo.ToInt32( GetSetting( settingName ) );
		}

		public int GetSettingInt( string settingName , int defaultValue )
		{
			return Todo.ToInt32( GetSetting( settingName ) , defaultValue );
		}

		/// <summary>
		/// Same quoting as in AppendPart, with null treated as an empty string.
		/// </summary>
		private static string _XPathLiteral( string value )
		{
			if( value == null )
				value = "";
			if( value.IndexOf( '\'' ) < 0 )
				return "'" + value + "'";
			if( value.IndexOf( '"' ) < 0 )
				return "\"" + value + "\"";
			return "concat('" + value.Replace( "'" , "',\"'\",'" ) + "')";
		}
	}
}
