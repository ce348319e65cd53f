/*
 * Resolves one part either as a control placed on a site page or as a registered part definition,
 * and routes its setting, parameter and style reads and writes to the matching store. The
 * constructor picks the mode. Given a site, page and control id, it takes the page's PdfAccess,
 * asks it for the part name and title, and builds the control's ascx path under the site parts
 * folder. Given only a part name, it points at the shared parts folder instead. _isReady gates
 * every public method, and _isInPage chooses between PdfAccess calls keyed by control id and
 * PrfTbdfAccess calls keyed by part name. The private style helpers rewrite an ascx file by
 * finding locate markers, patching tag attributes and stitching the text back together.
 */
using System;
using System.Collections.Specialized;
using System.CodeDom;
using System.Data;
using Allavia.Quick;
using Allavia.WebIntelli.Common;

namespace Allavia.WebIntelli.Core
{
    /// <summary>
    /// 元件配置访问器
    /// </summary>
    public class PartConfigAccess : GenericBaseClass
    {
        #region "  地址字段  "

        /// <summary>
        /// 元件名称
        /// </summary>
        public string PartName { get { return _partName; } }
        /// <summary>
        /// 元件标题
        /// </summary>
        public string PartTitle { get { return _partTitle; } }
        /// <summary>
        /// 元件是否已经插入页中
        /// </summary>
        public bool IsInPage { get { return _isInPage; } }
        /// <summary>
        /// 元件用户控件的物理路径
        /// </summary>
        public string AscxPath { get { return _ascxPath; } }

        /// <summary>
        /// These are filled by the constructor. After an early return they keep their defaults,
        /// except that _partName and _partTitle may already have been set by GetPartName before the
        /// folder check rejected the path.
        /// </summary>
        private string _partName = string.Empty;						//元件名称
        private string _partTitle = string.Empty;						//元件标题
        private bool _isInPage = false;									//元件是不是已经插入到页中
        private string _ascxPath = string.Empty;						//元件用户控件的物理路径

        #endregion

        #region "  变量区  "

        /// <summary>
        /// Page-level accessor taken from the WebPage, set only in page mode. Every use is
        /// therefore guarded by _isInPage.
        /// </summary>
        private PdfAccess _PdfAccess = null;
        /// <summary>
        /// These four are recorded only on the page path, after the ascx folder check has passed.
        /// </summary>
        private string _siteName = "";
        private string _ctrlId = "";
        private string _pagePath = "";
        private string _siteRootPath = "";
        #endregion

        #region "  构造函数  "
        public PartConfigAccess( string siteName, string pagePath, string ctrlId, string partName )
        {
            // Starts not ready so that every early return below leaves the accessor unusable.
            _isReady = false;
            // Page mode needs all three of site name, control id and page path to be non-empty. If
            // any of them is empty, the part-name branch is tried instead.
            if( siteName != "" && ctrlId != "" && pagePath != "")
            {
                // A missing site, file list, page or PdfAccess ends construction here, with
                // _isReady still false.
                WebSite site = SiteManage.Sites[siteName];
                if( site == null || site.Files == null ) return ;
                WebPage wpage = site.Files[pagePath];
                Todo.DebugOut( "PartConfigAccess    pagePath=" + pagePath + "     Files.Count=" + site.Files.Count);
                if( wpage == null || wpage.PdfAccess == null ) return ;
                this._PdfAccess = wpage.PdfAccess;
                // The part name and title come from the page's own definition for this control id,
                // not from the partName argument.
                this._PdfAccess.GetPartName( ctrlId, out this._partName, out this._partTitle );
                Todo.DebugOut( "PartConfigAccess    _PdfAccess=" + this._PdfAccess + "  _partName=" + this._partName );
                // For example, PartsPath "D:\s\Parts", part "News" and control "c1" give
                // "D:\s\Parts\News\c1.ascx".
                string pageAscxPath = site.PartsPath + "\\" + this._partName + "\\" + ctrlId + ".ascx";
                // Rejects a control id or part name that would resolve outside the part's folder.
                // For example, a control id of "..\..\x" resolves above that folder, so the
                // accessor stays not ready.
                if( !_IsUnderFolder( site.PartsPath + "\\" + this._partName, pageAscxPath ) ) return ;
                this._ascxPath = pageAscxPath;

                _siteName = siteName;
                _pagePath = pagePath;
                _ctrlId = ctrlId;
                _siteRootPath = site.RootPath;
                _isInPage = true;
                _isReady = true;
            }
            else if( partName != "")
            {
                // The configured path is joined with no separator, so it must already end in one.
                // For example, "D:\Parts\" plus "News" gives "D:\Parts\News\News.ascx".
                string partsPath = Common.Common.GetPath( "PartsPath" );
                string partAscxPath = partsPath + partName + "\\" + partName + ".ascx";
                if( !_IsUnderFolder( partsPath, partAscxPath ) ) return ;
                this._ascxPath = partAscxPath;
                this._partName = partName;
                _isInPage = false;
                _isReady = true;
            }
            else
            {
                _isReady = false;
            }
        }

        /// <summary>
        /// Both paths are normalized with GetFullPath. Trailing slashes are trimmed from the folder
        /// and exactly one separator is appended, so "C:\P\News" does not accept
        /// "C:\P\NewsX\a.ascx". The prefix test ignores case, and a null or empty folder means the
        /// current directory. For example, "C:\P\News\..\Other\c.ascx" becomes "C:\P\Other\c.ascx",
        /// which fails the test. Any exception from path normalization, such as from invalid
        /// characters, yields false.
        /// </summary>
        private static bool _IsUnderFolder( string folder, string filePath )
        {
            try
            {
                string root = System.IO.Path.GetFullPath( folder == null || folder == "" ? "." : folder ).TrimEnd( '\\', '/' ) + System.IO.Path.DirectorySeparatorChar;
                return System.IO.Path.GetFullPath( filePath ).StartsWith( root, StringComparison.OrdinalIgnoreCase );
            }
            catch( Exception )
            {
                return false;
            }
        }

        #endregion

        #region "  元件设置  "

        public DataTable ReadSettingTable()
        {
            // Returns null when not ready. Page mode reads this control instance's settings, while
            // part mode reads the part's registered settings from the PRF.
            if( !_isReady ) return null;
            if( _isInPage )
            {
                return _PdfAccess.ReadSettingTable( _ctrlId );
            }
            else
            {
                return PrfTbdfAccess.ReadSettingTable( this._partName );
            }
        }

        public bool WriteSettingTable( DataTable settingTable )
        {
            // This mirrors ReadSettingTable: it returns false when not ready and writes to the
            // same store that the read would use.
            if( !_isReady ) return false;
            if( _isInPage )
            {
                return _PdfAccess.WriteSettingTable( _ctrlId, settingTable );
            }
            else
            {
                return PrfTbdfAccess.WriteSettingTable( this._partName, settingTable);
            }
        }
       
        #endregion

        #region "  样式  "
        public NameValueCollection GetParameCol()
        {
            // Parameters exist only per placed control, so a ready accessor built from a part name
            // alone still returns null.
            if( _isReady && _isInPage) 
            {
                Todo.DebugOut( "PartConfigAccess.GetStyleParames    _ctrlId=" + _ctrlId );
                return this._PdfAccess.GetParameCol( _ctrlId );
            }
            return null;
        }
        public bool SetParameCol( NameValueCollection pars )
        {
            // Returns false unless this accessor is for a control placed on a page.
            if( _isReady && _isInPage ) 
            {
                Todo.DebugOut( "PartConfigAccess.SetStyleParames    _ctrlId=" + _ctrlId + "  pars=" + pars );
                return this._PdfAccess.SetParameCol( _ctrlId, pars );
            }
            return false;
        }

        /// <summary>
        /// 获取样式模板列表
        /// </summary>
        /// <returns></returns>
        public DataTable GetStyleTemplateList()
        {
            if (!_isReady) return null;
            // Works in both modes, because in page mode _partName holds the name that GetPartName
            // returned.
            return PrfTbdfAccess.GetStyleTemplateList(_partName);
        }

        public bool ReadCssAndHtml( out string partCss, out string borderCss, out string frontHtml, out string partHtml, out string behindHtml)
        {
			// The outputs are cleared first, so callers always receive empty strings when the
			// method returns false.
			partCss = "";
			borderCss = "";
			partHtml = "";
			frontHtml = "";
			behindHtml = "";
            if( _isReady && _isInPage ) 
            {
                Todo.DebugOut( "PartConfigAccess.ReadCssAndHtml    _ctrlId=" + _ctrlId );
                // The part markup is read straight from the control's ascx file. The CSS and the
                // surrounding HTML come from the page definition, and the return value is that
                // call's result.
                partHtml = FileDo.LoadByGB( _ascxPath );
                return _PdfAccess.ReadCssAndHtml( _ctrlId, out partCss, out borderCss, out frontHtml, out behindHtml);
            }
            return false;
        }

        public bool InsertStyle()
        {
            if( _isReady && _isInPage ) 
            {
                Todo.DebugOut( "PartConfigAccess.WriteCssAndHtml    _ctrlId=" + _ctrlId );
				// Returns false without delegating when the accessor is not ready or not placed on
				// a page.
				return this._PdfAccess.InsertStyle( _ctrlId ); 
            }
            return false;
        }
		
		/// <summary>
		/// 更新样式到文件指定标记包含的值
		/// </summary>
        /// <param name="ascxFile">文件路径</param>
        /// <param name="styleTable">文件</param>
        private static void _WriteStyleToAscx(string ascxFile, DataTable styleTable)
		{
			try
			{
				// An empty or unreadable file content ends the method without writing anything.
				string ascxString = FileDo.LoadByGB( ascxFile );
                if (ascxString == "") return;
				DataTable tempDt = DataDo.CreateDataTableBy( "locateName, startIndex, endIndex, oldValue, newValue" );
				// Matches a server comment of the form <%-- locate="name" --%>, then optional
				// whitespace, then one tag with no nested angle brackets. For example, the input
				// <%--locate="t"--%> <div class="a"> gives locateName "t" and oldValue <div
				// class="a">. The start and end indices cover the marker and the tag together.
				System.Text.RegularExpressions.Regex regLocate = new System.Text.RegularExpressions.Regex(@"<%--\s*locate=""(\w*)""\s*--%>\s*(<[^<>]*>)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				System.Text.RegularExpressions.MatchCollection mc = regLocate.Matches(ascxString);
				foreach ( System.Text.RegularExpressions.Match m in mc)
				{
					DataRow row = tempDt.NewRow();
					row["locateName"] = m.Groups[1].Value;
					row["startIndex"] = m.Index;
					// endIndex is exclusive, pointing just past the tag. _GenerateNewContent
					// resumes copying the untouched text from that position.
					row["endIndex"] = m.Index + m.Value.Length;
					row["oldValue"] = m.Groups[2].Value;
					tempDt.Rows.Add( row );
				}
                if (tempDt == null && tempDt.Rows.Count == 0) return;

                string sLocate, cssAttr, styleAttr, cssClass, inlineStyle;
                // Each style row with a locate name updates every marker row of the same name.
                // Marker rows that no style row names keep an empty newValue, and
                // _GenerateNewContent copies their original text unchanged.
                foreach (DataRow styleRow in styleTable.Rows)
                {
                    sLocate = DataDo.Get("locate", styleRow);
					if ( sLocate == "" ) continue;
					cssAttr = DataDo.Get("cssAttr", styleRow);
					styleAttr = DataDo.Get("styleAttr", styleRow);
                    cssClass = DataDo.Get("cssClass", styleRow);
					inlineStyle = DataDo.Get("inlineStyle", styleRow);
					foreach( DataRow tRow in tempDt.Rows )
					{
						if (sLocate != tRow["locateName"].ToString()) continue;
						string oldVauel = tRow["oldValue"].ToString();
						// The class attribute is patched only when both the attribute name and the
						// value are non-empty, and the inline style likewise. The style edit runs
						// on the result of the class edit, so both land on the same tag.
						if ( cssAttr != "" && cssClass != "" )
						{
							oldVauel = _GetStyleString(oldVauel, cssAttr, cssClass);
						}
						if ( styleAttr != "" && inlineStyle != "" )
						{
							oldVauel = _GetStyleString(oldVauel, styleAttr, inlineStyle);
						}
						tRow["newValue"] = oldVauel;
					}
				}
				string newContent = _GenerateNewContent(tempDt, ascxString);
				// An empty result means no marker got a new value, and the file is left untouched.
				if (newContent != "")
					FileDo.SaveByGB(ascxFile, newContent);
			}
			catch(Allavia.Quick.InnerAppExp ex)
			{
				// The application's own exception passes through unchanged, while any other
				// exception is wrapped with code -1.
				throw ex;
			}
			catch(Exception ex)
			{
				throw new Allavia.Quick.InnerAppExp( "", "未知异常：" + ex.Message, -1); 
			}
		}

		private static string _GetStyleString( string oldValue, string sAttr, string sValue)
		{
			string newValue = oldValue;
			// The attribute name is inserted into the pattern as it stands. The pattern needs
			// whitespace before the name, then "=", an optional quote, a value without <, > or
			// double quotes, and an optional closing quote.
			System.Text.RegularExpressions.Regex regAttr = new System.Text.RegularExpressions.Regex(@"\s+" + sAttr + "\\s*=\\s*['\"]?([^<>\"]*)?['\"]?(\\s*|/>$)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			System.Text.RegularExpressions.Match m = regAttr.Match(newValue);
			try
			{
				if (m.Success)
				{
					string s1 = m.Groups[1].Value;
					// Only the old attribute value is replaced, at its own place in the match, so the
					// attribute name stays as it is.
					int valueAt = m.Groups[1].Index - m.Index;
					// For example, with oldValue <div class="a">, sAttr "class" and sValue "b",
					// the match is ` class="a"` and valueAt is 8. That gives a1 = ` class="b"` and
					// the result <div class="b">.
					string a1 = m.Value.Substring(0, valueAt) + sValue + m.Value.Substring(valueAt + s1.Length);
					// Replace rewrites every match in the tag with the same a1 text.
					newValue = regAttr.Replace(newValue, a1);
				}
				else
				{
					// A missing attribute is inserted before the closing characters: two from the
					// end when the tag ends with />, otherwise one from the end, before >.
					string add = " " + sAttr + "=\"" + sValue + "\"";
					System.Text.RegularExpressions.Regex regLastChar = new System.Text.RegularExpressions.Regex(@"/>$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
					System.Text.RegularExpressions.Match m2 = regLastChar.Match(newValue);
					// For example, <img src="x"/> with class "b" becomes <img src="x" class="b"/>.
					if (m2.Success)
						newValue = newValue.Insert(newValue.IndexOf(newValue) + newValue.Length - 2, add);
					else
						newValue = newValue.Insert(newValue.IndexOf(newValue) + newValue.Length - 1, add);
				}
			}
			catch
			{
				// On any failure the tag is returned unchanged, so a bad edit never corrupts the
				// markup.
				newValue = oldValue;
			}
			return newValue;
		}

		private static string _GenerateNewContent(DataTable tempDt, string fileString)
		{
			string result = "";
			// There are at most two pieces per marker plus one tail piece: the untouched text
			// before each replaced tag, the replacement itself, and the rest of the file. This
			// relies on the rows being in ascending startIndex order, which is the order in which
			// Matches returns them.
			string[] strArray = new string[tempDt.Rows.Count * 2 + 1];
			bool first = true;
			int currentEnd = 0;
			int ind = 0;
			try
			{
				foreach (DataRow row in tempDt.Rows)
				{
					int start = DataDo.GetInt("startIndex", row);
					int end = DataDo.GetInt("endIndex", row);

                    string locateName = DataDo.Get("locateName", row);
                    string newValue = DataDo.Get("newValue", row);

					if (newValue != "")
					{
						if (first)
						{
							// The first replaced marker copies everything before it. Later markers
							// copy only the gap since the previous replaced marker's end.
							if (start > 0)
								strArray[ind++] = fileString.Substring(0, start);
							else
								strArray[ind++] = "";
							first = false;
							currentEnd = end;
						}
						else
						{
							if (start - currentEnd > 0)
								strArray[ind++] = fileString.Substring(currentEnd, start - currentEnd);
							else
								strArray[ind++] = "";
							currentEnd = end;
						}
						
						// The marker is rewritten in a normalized form, <%--locate="x" --%>,
						// directly followed by the tag. Any whitespace that stood between the
						// marker and the tag is dropped.
						if (locateName != "")
							strArray[ind++] = "<%--locate=\"" + locateName + "\" --%>" + newValue;
						else
							strArray[ind++] = newValue;
					}
				}
				// currentEnd stays 0 only when nothing was replaced. The array is then all nulls
				// and Concat yields "", which the caller treats as nothing to save.
				if (currentEnd > 0)
					strArray[ind++] = fileString.Substring(currentEnd) ;
				result = string.Concat(strArray);
			}
			catch
			{
				// Any failure returns the original text, so the file is rewritten with its old
				// content.
				result = fileString;
			}
			return result;
		}

        /// <summary>
        /// 对注册后的浮动元件设置参数值
        /// </summary>
        /// <param name="pars"></param>
        /// <returns></returns>
        public bool SetFloatParames(NameValueCollection pars)
        {
            // Floating-part parameters apply only to a control placed on a page. A part-only
            // accessor returns false.
            if (!_isReady) return false;
            if (_isInPage)
            {
                return _PdfAccess.SetFloatParames(_ctrlId, pars);
            }
            return false;
        }
        #endregion
    }
}
