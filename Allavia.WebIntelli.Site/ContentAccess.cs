/*
 * Reads and writes rows of a content table for one page part by joining two XML definitions: the
 * site content definition (the database name, plus columns and their real fields) and the page's
 * ".define" file (each control's virtual columns, whose fields map a name and a title onto a real
 * field through "bind"). The constructor resolves the part's virtual column and the real column it
 * binds to, then builds the connection string. Read turns a bracketed selector, with an optional
 * field list, into a SELECT and runs it. It then adds empty columns for unbound fields and
 * rewrites ResPath values relative to the page. Write turns paired name and value lists into one
 * INSERT or UPDATE.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Data;
using System.Text.RegularExpressions;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using SiteCore;

using Allavia.Quick;
using Allavia.WebIntelli.Common;
using Allavia.WebIntelli.Data.CMS;

namespace Allavia.WebIntelli.Site
{
    /// <summary>
    /// 内容访问对象
    /// </summary>
    public class ContentAccess
    {
        // 站点内容定义文件
        private static String _InSiteCSDFile = SiteCore.SitePath.CSDFile;
        // 站点 协议定义(Protocol Define)文件 夹
        private static string _InSitePDFsPath = SitePath.PDFsPath;

        //被绑定的虚拟列
        private XmlElem _virColXdn;
        //被绑定的实际列
        private XmlElem _colXdn;
        //内容列（表）名称
        private string _topValue;
        /// <summary>
        /// Real column name taken from the virtual column's "bind"; it is used directly as the
        /// table name in SQL and stays empty when no virtual column matched. _topValue above holds
        /// the "top n" clause captured by _IsAt.
        /// </summary>
        private string _colName;
        //数据库名称
        private string _dbName;
        //可用状态
        private bool _isReady;
        /// <summary>
        /// Set only when the constructor runs to its end; if the control has no Page yet, it stays
        /// false.
        /// </summary>
        public bool IsReady { get { return _isReady; } }

        //
        private XmlDoc _pdfDom = new XmlDoc();
        //
        private XmlDoc _csdfDom = new XmlDoc();
        //数据库配置
        private string DbConString = "";

        //页面虚拟相对路径
        private string _pageVirPath = "";

        // partName 用于所有都是同一个部件搜集数据结构的时候，如文本滚动等 
        public ContentAccess(UserControl partSelf, string tableName)
        {
            // 载入当前站点 站点内容定义元素
            _csdfDom.Load(_InSiteCSDFile);
            // The database name fills the "$_DbName_$" placeholder in the shared connection string
            // below.
            _dbName = _csdfDom.RootElem["dbName"];

            // A part not yet attached to a page cannot find its .define file, so only _dbName is
            // loaded and IsReady stays false.
            Page p = partSelf.Page;
            if (p == null)
                return;

            // Lookup and cast failures are swallowed so that the fallback to the page's own
            // AppRelativeVirtualPath still applies.
            try
            {
                // 获取当前页面元属性
                HiddenField hf = (HiddenField)p.FindControl("hfPagePath");
                if (hf != null)
                    _pageVirPath = hf.Value;
            }
            catch (Exception) { }

            // 如果上面的为空，则强制设置
            if (_pageVirPath == "")
                _pageVirPath = p.AppRelativeVirtualPath;

            //define all path
            string ppFile = p.Server.MapPath(_pageVirPath + ".define");
            // The control ID selects this part's entry in the .define file.
            string partId = partSelf.ID;

            //============
            _pdfDom.Load(ppFile);
            // For example, part "news1" with tableName "list" selects
            // //ctrl[@id='news1']/contentSource/virtualColumn[@name='list']; the result is null
            // when either level is missing.
            _virColXdn = _pdfDom.GetElem("//ctrl[@id='" + partId + "']/contentSource/virtualColumn[@name='" + tableName + "']");

            //通常是由"Site:PagePart"作为 partName 参数调用
            //调用者通常知道其内容是位于什么 数据列(column)
            //列的名字（没有对应的虚拟列时为空，Read 随后返回 null）
            _colName = _virColXdn == null ? "" : _virColXdn["bind"];
            // Read and Write both return early unless _virColXdn and _colXdn were both found here.
            _colXdn = _csdfDom.GetElem("//column[@name='" + _colName + "']");
            
            // The site-wide template is specialised to this site's database by substituting the
            // placeholder.
            DbConString = Common.Common.SiteConnectionString;
            DbConString = DbConString.Replace("$_DbName_$", _dbName);

            _isReady = true;
        }

        #region "INTERCEPTION"

        /// <summary>
        /// query is "[selector]" or "[selector].(f1|f2)"; colNameMode "name" aliases result columns
        /// by field name, and any other value aliases them by title. Returns null when metadata is
        /// missing, no real field is selected, the selector is empty or unrecognised, or the
        /// database call throws.
        /// </summary>
        public DataTable Read(string query, string colNameMode)
        {
            // Fixed at false here, so the sys_hidden filter is always appended below.
            bool isAdminMode = false;
            
            // 为了生成的SQL语句，许多元数据(column、field)，
            if (_dbName == "" || _colName == "" || _virColXdn == null || _colXdn == null)
                return null;

            // Both lists select the same fields: sqlFields aliases them by title and tmpFields by
            // name. Each item ends in a comma, which is trimmed after the loops.
            string sqlFields = "";
            string tmpFields = "";

            // 特殊查询内容：选择器与字段列表之间以 "]." 分开，选择器中的 "." 不算
            int _sep = query.IndexOf("].");
            // The split happens at the first "]." only. For example, "[@sys_id>3].(mc|jg)" becomes
            // "[@sys_id>3]" and "(mc|jg)", while "[*]" stays whole and reads every field.
            string[] Squery = _sep < 0 ? new string[] { query } : new string[] { query.Substring(0, _sep + 1), query.Substring(_sep + 2) };
            // 虚拟列名-文件类型的-表示"ResPath"资源路径的虚拟列名，需要转换为VirPath虚拟路径
            List<string> ResPathVirNameList = new List<string>();

            // 文件类型的-表示"ResPath"资源路径的列名，需要转换为VirPath虚拟路径的列名
            List<string> ResPathNamesList = new List<string>();

            // 在HTML中使用的虚拟列名
            List<string> virNames = new List<string>();

            // 实际绑定的列名
            List<string> colNames = new List<string>();

            // 建立SQL语句
            if (Squery.Length == 1)
            {
                #region "[查询内容] []"
                // full-access all fields

                //构建字段
                Todo.DebugOut("[ContentAccess.Read] Squery.Length==1");

                // Without a field list, every field of the virtual column is considered, in
                // document order.
                XmlNodeList fl = _virColXdn.GetNodes(@"fields/field");
                foreach (XmlNode n in fl)
                {
                    // [x] 命名成员类型
                    string field_name = XmlDo.GetAttr("name", n);
                    string field_title = XmlDo.GetAttr("title", n);
                    string field_bind = XmlDo.GetAttr("bind", n);
                    string field_type = XmlDo.GetAttr("type", n);
                    string field_mode = XmlDo.GetAttr("mode", n);

                    //=====
                    if (field_name == "" || field_type == "" || field_bind == "")
                        continue;

                    //<field name="new_cls" title="new_cls" bind="new_cls" />
                    XmlElem relCol = _colXdn.GetElem(@"fields/field[@name='" + field_bind + "']");
                    // A field whose bind exists in the real column becomes a SELECT item, e.g.
                    // bind="mc_col" title="Name" name="mc" gives "mc_col as Name," and "mc_col as
                    // mc,". Any other field is only added later as an empty result column.
                    if (relCol != null)
                    {
                        // 获取 name
                        sqlFields += field_bind + " as " + field_title + ",";
                        tmpFields += field_bind + " as " + field_name + ",";
                    }
                    else
                    {
                        virNames.Add(field_title);
                        colNames.Add(field_name);
                    }

                    //<field name="fbmc" title="分布名称" bind="fbmc" type="ResPath" mode="BindUrl" />
                    if (field_type == "ResPath" && field_mode != "VirPath")
                    {
                        // ResPath fields not in VirPath mode are remapped after the query. Titles
                        // and names are both kept so that the naming mode can pick one list.
                        ResPathNamesList.Add(field_title);
                        ResPathVirNameList.Add(field_name);
                    }
                }
                #endregion
            }
            else if (Squery.Length == 2)
            {
                #region "[查询内容].[字段列表]"
                //根据需要查询的字段构建字段
                Todo.DebugOut("[ContentAccess.Read] Squery.Length==2");


                //取出数据项并分割，并查询出数据结构定义中相关的定义
                //元素
                string fieldList = Squery[1].Trim();

                //先去掉首尾括号，然后去掉首尾空格
                if (fieldList.StartsWith("(") && fieldList.EndsWith(")"))
                    fieldList = fieldList.Substring(1, fieldList.Length - 2);
                // For example, " (mc | jg) " becomes "mc | jg"; each piece is trimmed when it is
                // looked up, and names with no matching field are skipped.
                fieldList = fieldList.Trim();

                // 分割列表project1.project2.project3
                //                      .(field1|field2|field3|field4)
                string[] fields = fieldList.Split('|');
                // Result columns follow the order of this list; a name given twice yields two
                // SELECT items.
                foreach (string f in fields)
                {
                    // 取出要查找的字段相关的定义
                    XmlElem n = _virColXdn.GetElem(@"fields/field[@name='" + f.Trim() + "']");
                    if (n == null)
                        continue;                    

                    // [x] 命名成员类型
                    string field_name = n["name"];
                    string field_bind = n["bind"];
                    string field_title = n["title"];
                    string field_type = n["type"];
                    string field_mode = n["mode"];

                    //=====
                    if (field_name == "" || field_type == "" || field_bind == "")
                        continue;

                    //<field name="new_cls" title="new_cls" bind="new_cls" />
                    XmlElem relCol = _colXdn.GetElem(@"fields/field[@name='" + field_bind + "']");
                    if (relCol != null)
                    {
                        // 获取 name
                        sqlFields += field_bind + " as " + field_title + ",";
                        tmpFields += field_bind + " as " + field_name + ",";
                    }
                    else
                    {
                        virNames.Add(field_title);
                        colNames.Add(field_name);
                    }

                    //<field name="fbmc" title="分布名称" bind="fbmc" type="ResPath" mode="BindUrl" />
                    if (field_type == "ResPath" && field_mode != "VirPath")
                    {
                        ResPathNamesList.Add(field_title);
                        ResPathVirNameList.Add(field_name);
                    }
                }
                #endregion
            }

            //====
            if (sqlFields == "" || tmpFields == "")
                return null;

            // 去掉首尾
            sqlFields = sqlFields.Substring(0, sqlFields.Length - 1);
            // Both strings are known to be non-empty here, so dropping the last character only
            // removes the trailing comma.
            tmpFields = tmpFields.Substring(0, tmpFields.Length - 1);
            
            // The name-based lists replace the title-based ones together, so virtual columns and
            // ResPath rewrites use the same aliases as the SELECT.
            if(colNameMode=="name")
            {
                // 采用名称模式
                sqlFields = tmpFields;
                //
                virNames = colNames;
                //
                ResPathNamesList = ResPathVirNameList;
            }

            // 构建记录选择器
            string _top = Squery[0].Trim();
            // The selector is the text between the first "[" and the first "]", e.g. "[ 12 ]"
            // gives "12".
            int _idx1 = Squery[0].IndexOf('[');
            int _idx2 = Squery[0].IndexOf(']');
            _top = Squery[0].Substring(_idx1 + 1, _idx2 - _idx1 - 1);

            //
            _top = _top.Trim();
            if (_top == "")
                return null;

            string sqlWhere = "";
            string selector = "";

            // Every branch leaves the statement ending in "where" or "and", and the visibility
            // clause appended below completes it.
            if (_top == "*")
            {
                //全部记录
                selector = "select " + sqlFields + " from " + _colName + " where";
            }
            else if (_IsNumber(_top))
            {
                #region "一条记录"

                // 一条 首个表内键（可有可无）
                XmlElem xn1 = _virColXdn.GetElem("fields/field[@type='id']");
                // A positive integer selects one record by the field typed "id", which must bind
                // to an existing real field. For example, "[12]" with id bound to sys_id gives
                // "where sys_id = 12 and".
                if (xn1 == null)
                    return null;

                string field_bind = xn1["bind"];
                if (field_bind == "")
                    return null;
                
                XmlElem xn2 = _colXdn.GetElem(@"fields/field[@name='" + field_bind + "']");
                if(xn2==null)
                    return null;

                // join查询，这个范围需要值
                selector = "select " + sqlFields + " from " + _colName + " where "
                    + field_bind + " = " + _top
                    + " and ";
                #endregion
            }
            else if (_top.StartsWith("@"))
            {
                Todo.DebugOut("value.StartsWith @");

                // 是否为“@xxx=abc&defg<2”的附加过滤条件，
                // 之间在任何范围均等于“{< Squery[1] and value.xx=value.abc >}”
                sqlWhere = _IsAt(_top);
                // _IsAt runs first, so _topValue is set before it is read here. For example,
                // "[@top 5&mc=abc]" gives "select top 5 ... where mc_col = 'abc' and ".
                selector = "select " + _topValue + " " + sqlFields + " from " + _colName + " where " + sqlWhere + " ";
            }

            //若生成的SQL语句
            if (selector == "")
                return null;

            //添加权限相关的语句
            if (!isAdminMode)
            {
                
                //=========
                //添加最新时间查询相关
                selector += " sys_hidden!=-1 order by sys_opTime DESC;";
            }
            else
            {
                //==========
                //添加最新时间查询相关
                selector += " 1=1 order by sys_opTime DESC;";
            }

            //同入数据库
            Todo.DebugOut("[ContentAccess.Read] 请求字符串：" + selector);
            // Selectors such as "0" or "abc" match no branch and have already returned null. The
            // appended " sys_hidden!=-1 order by sys_opTime DESC;" leaves out rows marked -1 and
            // lists the newest first.
            try
            {
                // Any exception from the query or the post-processing is logged, and null is
                // returned.
                DataTable dt = Data.CMS.Data.ReadToTable(DbConString, selector);

                #region "添加虚拟列"
                // Unbound fields still appear as empty columns, so bindings that name them find a
                // column.
                if (virNames.Count > 0)
                {
                    foreach (string col in virNames)
                        DataDo.AddDataCol(dt, col);
                }
                #endregion

                #region "若是文件类型的项（ResPath），则绑定为相应的VirPath"
                if (ResPathNamesList.Count > 0)
                {
                    // The same __pz is passed by ref to every mapping call, so state carries from
                    // one row to the next within this read.
                    string __pz = "";

                    foreach (DataRow dr in dt.Rows)
                    {
                        foreach (string col in ResPathNamesList)
                        {
                            string oldPath = DataDo.Get(col, dr);
                            // Converts the stored resource path into one usable from the current
                            // page's virtual path.
                            string newPath = MappingPath.ByAutoPage(oldPath, _pageVirPath, ref __pz);

                            // Values are written back only where the result has a column with that
                            // alias.
                            if (dt.Columns.Contains(col))
                                dr[col] = newPath;
                        }
                    }
                }
                #endregion

                //返回结果
                return dt;
            }
            catch (Exception ex)
            {
                Todo.DebugOut("[ContentAccess.Read] 出现未知异常：" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 执行写入动作
        /// </summary>
        /// <param name="query">query="[*]" 则为Insert， query="[xx]" 则为该记录的Update</param>
        /// <returns></returns>
        public bool Write(string query, string fieldName, string value)
        {
            #region "单值"

            // "(@xxx,@xxx)", "(xxx,xxx)" 都是可以的

            // 取出数据项并分割， 以取出其中的键值对
            // (@mc = abc & @jg = "ddd" | @cd = 3994)
            string[] fieldNames = fieldName.Split(',');
            // Names and values are paired by position, e.g. "mc,jg" with "abc,12" sets mc=abc and
            // jg=12. A comma inside a value splits it, so the counts then differ.
            string[] values = value.Split(',');

            //检测长度是否匹配
            if (fieldNames.Length != values.Length)
            {
                return false;
            }

            //是否有其基本的请求集合
            if (_dbName == "" || _colName == "" || _virColXdn == null || _colXdn == null)
            {
                return false;
            }

            string field_str = "";
            string value_str = "";
            string update_str = "";

            // 根据第2个范围，寻找范围绑定的真实路径与数据访问
            for (int i = 0; i < fieldNames.Length; i++)
            {
                // 取出要查找的字段相关的定义
                XmlElem n = _virColXdn.GetElem(@"fields/field[@name='" + fieldNames[i].Trim() + "']");

                if (n == null)
                    continue;

                // 绑定对应的 column.field.bind
                string bindStr = n["bind"];
                // System columns are never taken from input; sys_opTime is always set from the
                // clock below.
                if (bindStr == "" || bindStr == "sys_id" || bindStr == "sys_hidden" || bindStr == "sys_opUser" || bindStr == "sys_opTime")
                    continue;

                //是否存在相关联的字段绑定，以若绑定了已经不存在或错误了的名称的时候，自动使其失效
                XmlElem colXn = _colXdn.GetElem(@"fields/field[@name='" + bindStr + "']");
                // Fields whose bind no longer exists in the real column are dropped. Quotes are
                // doubled, so O'Neil is stored as 'O''Neil'.
                if (colXn != null)
                {
                    //设置绑定值 field
                    field_str += bindStr + ",";
                    value_str += "'" + values[i].Trim().Replace("'", "''") + "',";
                    update_str += bindStr + "='" + values[i].Trim().Replace("'", "''") + "',";
                }
            }

            //
            field_str += "sys_opTime";
            // sys_opTime is always added last. Even when no field matched, the statement still
            // inserts or updates the time.
            value_str += "'" + System.DateTime.Now.ToString() + "'";
            update_str += "sys_opTime='" + System.DateTime.Now.ToString() + "'";

            //
            string sql_doing = "";
            query = query.Trim();

            // 去除 "[ ]" 的间隔符号
            // 转换为 "sys_id = n"
            query = query.Substring(1, query.Length - 2).Trim();
            // "*" inserts a new row; a positive integer updates the row with that sys_id; anything
            // else fails.
            if (query == "*")
            {
                //全部记录

                //构建 insert 语句
                sql_doing = "insert into " + _colName + " ( "
                    + field_str
                    + " ) values ( "
                    + value_str
                    + " )";
            }
            else if (_IsNumber(query))
            {
                //一条记录

                //构建 update 语句
                sql_doing = " update " + _colName + " set "
                    + update_str
                    + " where sys_id = "
                    + query
                    + " ";
            }
            else
            {
                //错误

                //不符合要求
                return false;
            }

            //是否有构建 ？insert  ？update
            if (!string.IsNullOrEmpty(sql_doing))
            {
                //返回查询结果(1：成功，-1：失败，>1：内部错误)
                return Data.CMS.Data.RunCommand(DbConString, sql_doing) == 1;
            }

            //默认为失败
            return false;
            #endregion
        }

        /// <summary>
        /// 执行写入动作
        /// </summary>
        /// <returns></returns>
        public bool Write(string[] fields, string[] values)
        {
            return false;
        }

        /// <summary>
        /// 执行写入动作
        /// </summary>
        public bool Write(string query, string[] fields, string[] values)
        {
            return false;
        }
        
        #endregion

        #region "内部"
        //是否为 "top n" 形式的记录数限定
        private static bool _IsTop(string str)
        {
            // Matches, for example, "top 10" or "TOP  3", but not "top" alone or "top 3 x".
            return Regex.IsMatch(str, @"^top\s+\d+$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// 是否为@开头的附加过滤条件
        /// </summary>
        private string _IsAt(string value)
        {
            // Reset on every call so that a top clause from an earlier selector does not carry
            // into this one.
            _topValue = "";
            string sqlWhere = "";

            //1.去掉开始为@字符，最后用@表示字段名转换为真实名称
            string str = value.Substring(1);

            //2.替换@...:sys_id=1&&sys_id<3,avg(xxx)
            // 将&&换为&
            str = str.Replace("&&", "&");

            // Conditions are joined only by AND. A part that is neither "top n" nor a recognised
            // comparison is dropped.
            string[] data = str.Split('&');
            for (int i = 0; i < data.Length; i++)
            {
                //========清除前后多余的Space
                data[i] = data[i].Trim();

                //取出 TOP
                if(_IsTop(data[i]))
                {
                    _topValue = data[i];
                    continue;
                }

                //(大于，大于等于，小于，小于等于，等于，不等于，like)
                //([a-z0-9_]+)            开头，字段名
                //\s*                     ...前置至少有0位Space
                //(>|>=|<|<=|=|!=|like)   ...比较符
                //\s*                     ...后置至少有0位Space
                //\S+                     ...尾部，一个以上非空白字符
                Regex fixReg = new Regex(@"^([a-z0-9_]+)\s*(>=|<=|!=|>|<|=|like)\s*(\S+)$", RegexOptions.IgnoreCase);
                // The longer operators come first in the alternation, so "price>=10" gives
                // "price", ">=", "10" rather than splitting at ">". The value may not contain
                // whitespace.
                Match fixedMatch = fixReg.Match(data[i]);
                if (fixedMatch.Success)
                {
                    string virName = fixedMatch.Groups[1].ToString();

                    // The virtual field name must resolve through bind to an existing real field;
                    // otherwise the condition is dropped.
                    XmlElem virNameElem = _virColXdn.GetElem(@"fields/field[@name='" + virName + "']");
                    if (virNameElem == null)
                        continue;

                    string colName = virNameElem["bind"];
                    if (colName == "")
                        continue;

                    XmlElem virColXn2 = _colXdn.GetElem(@"fields/field[@name='" + colName + "']");
                    if (virColXn2 == null)
                        continue;

                    string op = fixedMatch.Groups[2].ToString();
                    string literal = _ToSqlLiteral(fixedMatch.Groups[3].ToString());
                    // For example, "mc=abc" with mc bound to title_col becomes "title_col =
                    // 'abc'".
                    data[i] = colName + " " + op + " " + literal;

                    sqlWhere += data[i] + " and ";
                }
            }
            // Each condition ends in "and ", ready for the visibility clause that Read appends;
            // the result is empty if nothing matched.
            return sqlWhere;
        }

        /// <summary>
        /// 将过滤条件的值转换为SQL常量（数值原样保留，其余按字符串常量处理）
        /// </summary>
        private static string _ToSqlLiteral(string value)
        {
            // Plain numbers such as "12" or "-3.5" pass through unquoted.
            if (Regex.IsMatch(value, @"^[+-]?\d+(\.\d+)?$"))
                return value;

            string inner = value;
            // A value that is already quoted is kept as it is when all its inner quotes are
            // doubled, e.g. "'it''s'". Otherwise, as with "'a'b'", the inner quotes are doubled to
            // give "'a''b'". Unquoted text such as abc becomes 'abc'.
            if (inner.Length >= 2 && inner.StartsWith("'") && inner.EndsWith("'"))
            {
                inner = inner.Substring(1, inner.Length - 2);
                if (!inner.Replace("''", "").Contains("'"))
                    return "'" + inner + "'";
            }
            return "'" + inner.Replace("'", "''") + "'";
        }

        /// <summary>
        /// 检测是否为正整数
        /// </summary>
        private static bool _IsNumber(string str)
        {
            // Accepts "12" and "+5", but rejects "0", "012", "-1" and decimals.
            return Regex.IsMatch(str, @"^\+?[1-9][0-9]*$");
        }
        #endregion
    }

    public enum ReadOption
    {
        ReadAll=1,
        ReadOne=2,
        ReadTopSome=3,
        NoOrder=4,
        OrderByDesc=5,
        OrderByAcs=6,
    }

    /// <summary>
    /// Name and English share 0, and Title and UniCode share 1, so each pair names the same value.
    /// </summary>
    public enum FieldNameMode
    {
        Name=0,
        Title=1,
        English=0,
        UniCode=1,
    }
}
