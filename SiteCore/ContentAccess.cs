/*
 * Reads and writes the rows behind one part's virtual column by turning short query strings into
 * SQL against a database described by two XML definitions. The constructor loads the site
 * content-source definition and takes the database name from its root. It then finds the page's
 * .define file, locates the part's virtualColumn by control id and table name, and uses its bind
 * attribute to pick the real column (table) node. Read and Write map virtual field names to bound
 * column names through these two nodes, and return null or false when any of them was not found.
 * _IsAt stores a top clause in _topValue, which Read uses right after calling it.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text.RegularExpressions;

using ElviBex;
using Allavia.WebIntelli.Data.CMS;

namespace SiteCore
{
	/// <summary>
	/// 内容存取对象。网站的全部内容都使用该对象进行存取。
	/// </summary>
    public class ContentAccess
    {
        #region Public Method
        /// <summary>
        /// True once the constructor had a page and finished loading both definitions; it does not
        /// mean the virtual column or table was found, which Read and Write check on their own.
        /// </summary>
        public bool IsReady { get { return _isReady; } }
        #endregion
        #region [Property private] _virColXdn
        /// <summary>
        /// The page definition's virtualColumn node for this part and table name; its fields/field
        /// children carry the name, title, bind, type and mode attributes that Read, Write and
        /// _IsAt translate. Null when the .define file has no match.
        /// </summary>
        private XmlDomNode _virColXdn = null;
        #endregion

        #region [Property private] _colXdn
        /// <summary>
        /// Content-source column node whose name equals the virtual column's bind value; a field is
        /// usable only if its bind also appears under this node's fields/field.
        /// </summary>
        private XmlDomNode _colXdn = null;
        #endregion


        #region [Property private] _topValue
        /// <summary>
        /// Holds a 'top N' term found by the latest _IsAt call, or empty; Read places it right
        /// after select.
        /// </summary>
        private string _topValue = null;
        #endregion

        #region [Property private] _colName
        /// <summary>
        /// Real table name used in the SQL from clause; empty when the virtual column is missing or
        /// has no bind.
        /// </summary>
        private string _colName = null;
        
        #endregion

        #region [Property private] _dbName
        private string _dbName = null;
        #endregion

        #region [Property private] _isReady
        
        private bool _isReady = false;
        #endregion

        #region [Property private] _pageVirPath
        /// <summary>
        /// Virtual path of the requesting page; Read also uses it to map stored resource paths.
        /// </summary>
        private string _pageVirPath = "";
        #endregion

        /// <summary>
        /// 内容存取对象的构造实现。
        /// </summary>
        /// <param name="partSelf">promote：传入控件加载的部件，以便加载UC控件encounter：传入对象用于获取Page对象</param>
        /// <param name="tableName">promote：传入上下文部件的内容源表名encounter：传入的数据表名称</param>
        public ContentAccess(UserControl partSelf, string tableName)
        {
            /// <summary>
            /// promote:构建数据源连接字符串，为数据读写做准备
            /// </summary>
            _csdfDom.Load(_InSiteCSDFile);
            // Field initializers have already created _csdfDom, and this runs before the page
            // check, so _dbName is set even when the constructor returns early.
            _dbName = _csdfDom.RootNode.GetAttr("dbName");

            Page page = partSelf.Page;
            // Without a page there is no path to find the .define file, so the object stays not
            // ready.
            if (page == null)
                return;

            // A page may carry its content path in a hidden field named hfPagePath, which takes
            // priority over the page's own path; any exception from the lookup or cast is ignored
            // and the fallback below applies.
            try
            {
                HiddenField hfPagePath = (HiddenField)page.FindControl("hfPagePath");
                if (hfPagePath != null)
                    _pageVirPath = hfPagePath.Value;
            }
            catch ( Exception )
            {
            }

            // Example: with no hidden field and page ~/news/list.aspx, the definition file is
            // ~/news/list.aspx.define mapped to disk.
            if (_pageVirPath == "")
                _pageVirPath = page.AppRelativeVirtualPath;

            //加载页面借口定义文件。页面定义文件和页面后缀直接不加任何字符或者符号。
            string pdfFileName = page.Server.MapPath(_pageVirPath + ".define");

            //根据UC控件的定义来获取页面的数据源定义
            string partId = partSelf.ID;

            /// <summary>
            /// promote: 页面定义文件加载
            /// </summary>
            _pdfDom.Load(pdfFileName);
            // Example: part id 12 and table name news select
            // //ctrl[@id='12']/contentSource/virtualColumn[@name='news'].
            _virColXdn = _pdfDom.GetNode("//ctrl[@id='" + partId + "']/contentSource/virtualColumn[@name='" + tableName + "']");

            _colName = _virColXdn == null ? "" : _virColXdn.GetAttr("bind");

            // An empty _colName already makes Read and Write return early, whatever this lookup
            // finds.
            _colXdn = _csdfDom.GetNode("//column[@name='" + _colName + "']");

            DbConString = SitePath.DBSqlConStr( _dbName );

            _isReady = true;
        }

        /// <summary>
        /// 读取数据集
        /// </summary>
        /// <param name="query">promote: 类似如下的定义
        ///    &lt;query&gt;coluser[*&sys_opTime=&much[][用户表]@ ..sys_plang=&{@pageLanguage:@..{0}语言}]&lt;/query&gt;
        ///    
        ///    [*] - 表示可做如下查询，@{n}表示第几个参数<br />
        ///    1. a[4,7,8,11]  表示选出列ID为4,7,8,11<br />
        ///    2. a[*] 表示选出该虚拟列的所有列<br />
        ///    3. a[@parentColId]   表示将@parentColId的值作为得到的id，如果@parentColId的值像1这样表示的值<br />
        ///    4. a[top 2 | 3  &sys_plang=en &much  ]   表示选择top 2的值，__数量限制__默认为前端要展示的值，使用后端数据时应该使用该定义，a标准表示虚拟列的编号<br />
        ///    5. a[top 20 | 5   &much[3]@.sys_title != abc &sys_opTime=@sys_opTime]表示选择sys_title不为abc,top 3的所有数据，或者3为{@避免注入式攻击，当作为@时则表示使用了\转义后的参数<br />
        ///    6. a[@arg0=2]  <br />
        /// 
        /// 
        /// encounter: SQL语言 Where子句使用语法<br/>
        /// </param>
        /// <param name="colNameMode">promote:表的字段名方式。是use来做为列名<br/>
        /// 是bind做为列名<br/></param>
        /// <returns></returns>
        public System.Data.DataTable Read(string query, string colNameMode)
        {
            bool debugOutRead = false;    // 用于调试的变量：为 true 时连隐藏的行也读出
            // Any missing piece of the constructor's lookups means no query can be built.
            if (_dbName == "" || _colName == "" || _virColXdn == null || _colXdn == null)
                return null;

            // baseSt collects 'bind as title' select items and outSt collects 'bind as name'
            // items; colNameMode picks one of them later.
            string baseSt = "";
            string outSt = "";

            // Splitting on '.' separates the selection from an optional output list, e.g.
            // news[*].(title|date) gives 'news[*]' and '(title|date)'. A query with more than one
            // '.' matches neither branch below, leaves both select lists empty and so returns
            // null.
            string[] sqPas = query.Split('.');
            
            List<string> resPathUses = new List<string>();
            List<string> resPathBinds = new List<string>();
            List<string> noResPathUses = new List<string>();
            List<string> noResPathBinds = new List<string>();
            if (sqPas.Length == 1)
            {
                // 在不指定传出数据格式情况下，则以虚拟列的字段定义为基准输出全部数据
                Todo.DebugOut("[ContentAccess.Read] Squery.Length==1");
                // Without an output list, every field of the virtual column is output in
                // definition order.
                System.Xml.XmlNodeList xl = _virColXdn.GetNodes("fields/field");
                foreach (System.Xml.XmlNode xn in xl)
                {
                    string useName = XmlDom.GetAttr("name", xn);
                    string useTitle = XmlDom.GetAttr("title", xn);
                    string bindName = XmlDom.GetAttr("bind", xn);
                    string dataType = XmlDom.GetAttr("type", xn);
                    string mode = XmlDom.GetAttr("mode", xn);

                    // A field lacking name, type or bind is skipped entirely.
                    if (useName == "" || dataType == "" || bindName == "")
                        continue;

                    XmlDomNode xdnBind = _colXdn.GetNode("fields/field[@name='" + bindName + "']");

                    if (xdnBind != null)
                    {
                        baseSt = baseSt + bindName + " as " + useTitle + ",";
                        outSt = outSt + bindName + " as " + useName + ",";
                    }
                    else
                    {
                        resPathUses.Add( useTitle );
                        resPathBinds.Add( useName );
                    }

                    // This check is independent of the one above, so a ResPath field can be both
                    // selected and path-mapped.
                    if (dataType == "ResPath" && mode != "VirPath")
                    {
						noResPathUses.Add( useTitle );
                        noResPathBinds.Add( useName );
                    }
                }
            }
            else if (sqPas.Length == 2)
            {
                Todo.DebugOut("[ContentAccess.Read] Squery.Length==2");
                // 在指定传出数据格式情况下，则以传入的虚拟列为基准输出格式数据
                string outFormat = sqPas[1].Trim();
                // Example: '(title | date)' becomes 'title | date', is split on '|' into 'title'
                // and 'date', and each is trimmed and looked up by name; unknown names are
                // skipped.
                if (outFormat.StartsWith("(") && outFormat.EndsWith(")"))
                    outFormat = outFormat.Substring(1, outFormat.Length - 2);

                outFormat = outFormat.Trim();
                string[] ofps = outFormat.Split('|');
                foreach (string ofp in ofps)
                {
                    XmlDomNode xdnField = _virColXdn.GetNode("fields/field[@name='" + ofp.Trim() + "']");
                    if (xdnField == null)
                        continue;

                    string useName = xdnField.GetAttr("name");
                    string bindName = xdnField.GetAttr("bind");
                    string useTitle = xdnField.GetAttr("title");
                    string dataType = xdnField.GetAttr("type");
                    string mode = xdnField.GetAttr("mode");

                    if (useName == "" || dataType == "" || bindName == "")
                        continue;

                    XmlDomNode xdnBind = _colXdn.GetNode("fields/field[@name='" + bindName + "']");
                    if (xdnBind != null)
                    {
                        baseSt = baseSt + bindName + " as " + useTitle + ",";
                        outSt = outSt + bindName + " as " + useName + ",";
                    }
                    else
                    {
                        resPathUses.Add(useTitle);
                        resPathBinds.Add( useName );
                    }

                    if (dataType == "ResPath" && mode != "VirPath")
                    {
						noResPathUses.Add( useTitle );
                        noResPathBinds.Add( useName );
                    }
                }
            }

            // No selectable field means no select list, so no query can run.
            if (baseSt == "" || outSt == "")
                return null;

            // Drops the trailing comma left by the loops.
            baseSt = baseSt.Substring(0, baseSt.Length - 1);
            outSt = outSt.Substring(0, outSt.Length - 1);

            
            string showModeFieldName = colNameMode;
            // Only the exact value 'name' switches to field names as column aliases and uses the
            // name lists for later column handling; any other value keeps the titles.
            if ( showModeFieldName == "name" )
			{
                baseSt = outSt;
                resPathUses = resPathBinds;
                noResPathUses = noResPathBinds;
			}

            // 作成条件语句
            // promote: 在这里解析select参数
            string selParam = sqPas[0].Trim();
            
            // 当select语句要求全部数据时使用
            int posL = sqPas[0].IndexOf('[');
            // The selection is the text between the first '[' and the first ']' of the first part,
            // e.g. 'news[ 12 ]' gives '12'.
            int posR = sqPas[0].IndexOf(']');

            selParam = sqPas[0].Substring(posL + 1, posR - posL - 1);
            selParam = selParam.Trim();
            if (selParam == "")
                return null;

            string condition1 = "";  // 条件语句：where id = 2
            string condition2 = "";  // 条件语句：where title like '%name%'
            // Three forms are accepted: '*' for every row, a positive integer for one id, or an
            // '@' condition list; anything else leaves condition1 empty and returns null.
            if (selParam == "*")
            {
                condition1 = "select " + baseSt + " from " + _colName + " where";
            }
            else if (_IsNumber(selParam))
            {
                #region 数量条件
                // The id form needs a virtual field of type id whose bind exists in the table;
                // '12' with bind sys_id gives 'where sys_id = 12 and ' before the common tail.
                XmlDomNode xdnId = _virColXdn.GetNode("fields/field[@type='id']");
                if (xdnId == null)
                    return null;

                string bindName = xdnId.GetAttr("bind");
                if (bindName == "")
                    return null;

                XmlDomNode xdnBindField = _colXdn.GetNode("fields/field[@name='" + bindName + "']");
                if (xdnBindField == null)
                    return null;

                condition1 = "select " + baseSt + " from " + _colName + " where " + bindName + " = " + selParam + " and ";
				#endregion
            }
            else if (selParam.StartsWith("@"))
            {
                #region 动态条件。
                Todo.DebugOut("value.StartsWith @");
                // _IsAt must run before condition1 is built because it sets _topValue; '@top 5 &
                // title like abc', with title bound to sys_title, gives 'select top 5 ... where
                // sys_title like abc and '.
                condition2 = _IsAt(selParam);

                condition1 = "select " + _topValue + " " + baseSt + " from " + _colName + " where " + condition2 + " ";
                #endregion
            }
            
            if (condition1 == "")
                return null;

            // Every form leaves its where text ready for one more term. That term is the
            // hidden-row filter, or 1=1 when debugOutRead is true, and rows always come newest
            // first by sys_opTime.
            if (!debugOutRead)
            {
                condition1 += @" sys_hidden!=-1 order by sys_opTime DESC;";
            }
            else
            {
                condition1 += @" 1=1 order by sys_opTime DESC;";
            }

            Todo.DebugOut("[ContentAccess.Read] 请求字符串：" + condition1);
            try
            {
                // Any exception from the query or post-processing is logged and turned into a null
                // result.
                System.Data.DataTable tb = Data.ReadToTable(DbConString, condition1);

                // Columns the table lacks are added by name so callers see every requested field.
                if (resPathUses.Count > 0)
                    foreach (string field in resPathUses)
                        Todo.AddDataCol(field, tb);

                if (noResPathUses.Count > 0)
                {
                    // relativePath is handed by ref to MappingPath.ByAutoPage for every row and
                    // field.
                    string relativePath = "";
                    
                    foreach (System.Data.DataRow dr in tb.Rows)
                    {
                        foreach (string field in noResPathUses)
                        {
                            // Each stored path is mapped against the page path, and only columns
                            // present in the result are overwritten.
                            string physicalPath = Todo.Get(field ,dr);
                            string virPath = CommonCore.MappingPath.ByAutoPage(physicalPath, _pageVirPath, ref relativePath);
                            if( tb.Columns.Contains( field ) )
                                dr[field] = virPath;
                        }
                    }
                }

                return tb;
            }
            catch ( Exception ex )
            {
                Todo.DebugOut("[ContentAccess.Read] 出现未知异常：" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 写入
        /// </summary>
        /// <param name="query">promote: like [*] or [*@parentColxx=xx]</param>
        /// <param name="fieldName">promote: 序列用,连接起来的字串。fieldName为用户页面里的虚拟名称</param>
        /// <param name="value">promote: 序列用,连接起来的字串。</param>
        /// <returns>encounter: true时为成功,false时失败。</returns>
        public bool Write(string query,string fieldName, string value)
        {
            // Names and values pair by position after splitting on ',', so a value containing a
            // comma shifts the pairing and usually makes the counts differ, which returns false.
            string[] outField = fieldName.Split(',');
            string[] values = value.Split(',');

            if (outField.Length != values.Length)
            {
                return false;
            }

            if (_dbName == "" || _colName == "" || _virColXdn == null || _colXdn == null)
            {
                return false;
            }

            string fieldStr = "";
            string valueStr = "";
            string updateStr = "";

            for (int i = 0; i < outField.Length; i++)
            {                
                XmlDomNode xdnField = _virColXdn.GetNode("fields/field[@name='" + outField[i].Trim() + "']");
                if (xdnField != null)
                {
                    string bindName = xdnField.GetAttr("bind");
                    
                    // System columns are never written from input; sys_opTime is set below
                    // instead.
                    if(bindName=="" || bindName=="sys_id" || bindName=="sys_hidden" || bindName=="sys_opUser" || bindName=="sys_opTime" )
                        continue;

                    XmlDomNode xdnBind = _colXdn.GetNode("fields/field[@name='" + bindName + "']");
                    if (xdnBind != null)
                    {
                        // Single quotes are doubled so each value stays inside its quoted SQL
                        // literal; the same text feeds both the insert and the update lists.
                        string safeValue = values[i].Trim().Replace("'", "''");
                        fieldStr = fieldStr + bindName + ",";
                        valueStr = valueStr + "'" + safeValue + "',";
                        updateStr = updateStr + bindName +"='"+ safeValue + "'," ;
                    }
                }
            }

            // The operation time is always appended last, and each earlier item already ends with
            // ','. If no field matched, an insert still writes sys_opTime alone.
            fieldStr += "sys_opTime";
            valueStr = valueStr + "'" + System.DateTime.Now.ToString() + "'";
            updateStr = updateStr + "sys_opTime='" + System.DateTime.Now.ToString() + "'";

            string sqlString = "";
            query = query.Trim();
            // The first and last characters are dropped without checking that they are brackets:
            // '[*]' inserts a row, '[12]' updates the row with sys_id 12, and anything else
            // returns false.
            query = query.Substring(1, query.Length-2).Trim();
            if (query == "*")
                sqlString = "insert into " + _colName + " ( " + fieldStr + " ) values ( " + valueStr + " )";
            else if (_IsNumber(query))
                sqlString = " update " + _colName + " set " + updateStr + " where sys_id = " + query + " ";
            else
                return false;

            // Success means RunCommand returned exactly 1.
            if (!string.IsNullOrEmpty(sqlString))
                return Allavia.WebIntelli.Data.CMS.Data.RunCommand(DbConString, sqlString) == 1;
            else
                return false;
        }

        /// <summary>
        /// 更新指定字段。
        /// </summary>
        /// <param name="fields"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public bool Write(string[] fields, string[] values)
        {  
            return false;
        }

        /// <summary>
        /// 更新指定Query的字段
        /// </summary>
        /// <param name="query">[1|xx]</param>
        /// <param name="fields"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public bool Write(string query, string[] fields,string[] values)
        {

            return false;
        }

        #region Public Static
        /// <summary>
        /// Static fields are set once per type from SitePath.
        /// </summary>
        private static string _InSiteCSDFile = SitePath.CSDFile;
        private static string _InSitePDFsPath = SitePath.PDFsPath;
		/// <summary>
		/// Instance initializers run before the constructor body, so both documents exist when it
		/// calls Load.
		/// </summary>
		private XmlDom _pdfDom = new XmlDom();
		private XmlDom _csdfDom = new XmlDom();
		private string DbConString = "";
		

		/// <summary>
        /// 格式top 20
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        static private bool _IsTop(string str)
        {
            // Matches a whole term such as 'top 20' or 'TOP  5' and nothing more.
            return Regex.IsMatch(str, @"^top\s+\d+$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// 格式@...
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string _IsAt(string value)
        {
            _topValue = "";

            string outValue = "";
            // Drops the leading '@', collapses '&&' to '&' and splits the rest into terms.
            string cond = value.Substring(1);
            cond = cond.Replace("&&", "&");
            string[] ands = cond.Split('&');
            for (int i = 0; i < ands.Length; i++)
            {
                ands[i] = ands[i].Trim();

                if (_IsTop(ands[i]))
                {
                    _topValue = ands[i];
                    continue;
                }


                // A term must be a field, an operator and one token without spaces, e.g. 'title
                // like abc'; terms that don't match, or whose field has no bind in the table, are
                // dropped.
                Regex conRg = new Regex(@"^([a-z0-9_]+)\s*(>|>=|<|<=|=|!=|like)\s*\S+$", RegexOptions.IgnoreCase);
                Match conMh = conRg.Match(ands[i]);
                if (conMh.Success)
                {
                    string fieldName = conMh.Groups[1].ToString();

                    XmlDomNode xdnVirField = _virColXdn.GetNode("fields/field[@name='" + fieldName + "']");

                    if (xdnVirField != null)
                    {
                        string fieldBind = xdnVirField.GetAttr("bind");
                        if (fieldBind != "")
                        {
                            XmlDomNode xdnField = _colXdn.GetNode("fields/field[@name='" + fieldBind + "']");
                            if (xdnField != null)
                            {
                                // Only the leading field name is replaced with its bind, giving
                                // e.g. 'sys_title like abc'.
                                Regex conRg1 = new Regex("^" + fieldName);
                                ands[i] = conRg1.Replace(ands[i], fieldBind);
                                outValue = outValue + ands[i] + " and ";
                            }
                        }
                    }
                }

            }

            // The result is empty or ends with ' and ', so Read can append its hidden-row filter
            // directly.
            return outValue;
        }

        static private bool _IsNumber(string str)
        {
            // Accepts positive integers without leading zeros, optionally with '+': '12' and '+3'
            // pass, while '0', '012' and '-1' fail.
            return Regex.IsMatch(str, @"^\+?[1-9][0-9]*$");
        }
        #endregion
    }
}
