using System;
using System.Web;
using System.Web.UI;
using System.Data;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

namespace ElviBex
{
	/// <summary>
	/// Static helpers that read request, view-state, session and collection values without
	/// throwing. Every lookup swallows its exception, writes it through DebugOut and returns "",
	/// false, 0 or the caller's default, so callers cannot tell a missing key from a bad value.
	/// </summary>
	public class Todo
	{
		//宣告类库
		[DllImport("kernel32",EntryPoint="OutputDebugString")]
		public extern static void OutputDebugString(string  lpszOutputString);

		/// <summary>
		/// 调整名称，如把 test2 改成 test3
		/// </summary>
		/// <param name="oldName"></param>
		/// <returns>新名称</returns>
		private static Regex nameRg=new Regex(@"^(\D*)(\d+)$");
		/// <summary>
		/// Increments a trailing number, or appends 1 when there is none: "test2" becomes "test3"
		/// and "test" becomes "test1". Digits too large for Int32 make the conversion fail, so the
		/// count restarts from 0 and "a99999999999" becomes "a1". A null argument throws at Trim.
		/// </summary>
		public static string AdjustName(string oldName)
		{
			oldName=oldName.Trim();
			Match mc=nameRg.Match(oldName);
			if(mc.Success)
			{
				int oldNum=0;
				try
				{
					oldNum=Convert.ToInt32(mc.Groups[2].Value);
				}
				catch(Exception){}
				oldNum++;
				return mc.Groups[1].Value+oldNum;
			}
			else
			{
				// Also reached for an empty string, which yields "1".
				return oldName+"1";
			}
		}

		/// <summary>
		/// 调整标题，如把 test（2）改成 test（3）
		/// </summary>
		/// <param name="oldName"></param>
		/// <returns>新标题</returns>
		private static Regex titleRg=new Regex(@"^(\S*)\s*\((\d+)\)$");
		/// <summary>
		/// Increments a number in parentheses: "test (2)" becomes "test(3)", and any space before
		/// "(" is dropped. The prefix may not contain whitespace, so "my test(2)" does not match
		/// and becomes "my test(2)(1)".
		/// </summary>
		public static string AdjustTitle(string oldName)
		{
			oldName=oldName.Trim();
			Match mc=titleRg.Match(oldName);
			if(mc.Success)
			{
				int oldNum=0;
				try
				{
					oldNum=Convert.ToInt32(mc.Groups[2].Value);
				}
				catch(Exception){}
				oldNum++;
				return mc.Groups[1].Value+"("+oldNum+")";
			}
			else
			{
				return oldName+"(1)";
			}
		}

		/// <summary>
        /// 取 Http Post 值
        /// </summary>
        /// <param name="name"></param>
        /// <param name="hr"></param>
		public static string GetPost(string name,HttpRequest hr)
		{
			string value="";
			try
			{
				// Form[name] is null when the field is absent, so Trim throws and "" is returned
				// with a debug message.
				value=hr.Form[name].Trim();
			}
			catch(Exception ex)
			{
                DebugOut("Get Post '" + name + "' Error: " + ex.Message);
			}
			return value;
		}

		/// <summary>
        /// 取 Http Query 值
        /// </summary>
        /// <param name="name"></param>
        /// <param name="hr"></param>
		public static string GetQuery(string name,HttpRequest hr)
		{
			string value="";
			try
			{
				value=hr.QueryString[name].Trim();
			}
			catch(Exception ex)
			{
                DebugOut("Get Query '" + name + "' Error: " + ex.Message);
			}
			return value;
		}

		/// <summary>
        /// 取 Http Query/Post 值
        /// </summary>
        /// <param name="name"></param>
        /// <param name="hr"></param>
		public static string Get(string name,HttpRequest hr)
		{
			string value="";
			try
			{
				// The query string wins over the form when both carry the name. If neither has it,
				// the Form lookup throws and "" is returned.
				if(hr.QueryString[name] != null)
				{
					value=hr.QueryString[name].Trim();
				}
				else
				{
					value=hr.Form[name].Trim();
				}
			}
			catch(Exception ex)
			{
                DebugOut("Get Query/Post string '" + name + "' Error: " + ex.Message);
			}
			return value;
		}

		/// <summary>
        /// 取 Http Query/Post Bool 值
        /// </summary>
        /// <param name="name"></param>
        /// <param name="hr"></param>
		public static bool GetBool(string name,HttpRequest hr)
		{
			try
			{
				string value="";
				if(hr.QueryString[name] != null)
				{
					value=hr.QueryString[name].Trim().ToLower();
				}
				else
				{
					value=hr.Form[name].Trim().ToLower();
				}
				// Only a case-insensitive "true" gives true. "1", "yes" and "on" all give false.
				if(value == "true")
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch(Exception ex)
			{
                DebugOut("Get Query/Post bool '" + name + "' Error: " + ex.Message);
				return false;
			}
		}

		/// <summary>
        /// 取 Http Query/Post Bool 值
        /// </summary>
        /// <param name="name"></param>
        /// <param name="hr"></param>
        /// <param name="defaultValue"></param>
		public static bool GetBool(string name,HttpRequest hr,bool defaultValue)
		{
			try
			{
				string value="";
				if(hr.QueryString[name] != null)
				{
					value=hr.QueryString[name].Trim().ToLower();
				}
				else
				{
					value=hr.Form[name].Trim().ToLower();
				}
				// With a true default, everything but "false" counts as true. With a false
				// default, only "true" counts as true. A missing key returns the default through
				// the catch block.
				if(defaultValue)
				{
					if(value == "false")
					{
						return false;
					}
					else
					{
						return true;
					}
				}
				else
				{
					if(value == "true")
					{
						return true;
					}
					else
					{
						return false;
					}
				}
			}
			catch(Exception ex)
			{
                DebugOut("Get Query/Post bool '" + name + "' Error: " + ex.Message);
				return defaultValue;
			}
		}

		/// <summary>
        /// 取 Http Query/Post Int 值
        /// </summary>
        /// <param name="name"></param>
        /// <param name="hr"></param>
		public static int GetInt(string name,HttpRequest hr)
		{
			return GetInt(name,hr,0);
		}

		/// <summary>
        /// 取 Http Query/Post Int 值
        /// </summary>
        /// <param name="name"></param>
        /// <param name="hr"></param>
        /// <param name="defaultValue"></param>
		public static int GetInt(string name,HttpRequest hr,int defaultValue)
		{
			try
			{
				string value="";
				if(hr.QueryString[name]!=null)
				{
					value=hr.QueryString[name];
				}
				else
				{
					value=hr.Form[name];
				}
				// A key missing from both query and form, like non-numeric or overflowing text,
				// gives defaultValue.
				return value==null ? defaultValue : Convert.ToInt32(value);
			}
			catch(Exception ex)
			{
                DebugOut("Get ViewState int '" + name + "' Error: " + ex.Message);
				return defaultValue;
			}
		}

		/// <summary>
        /// 取 ViewState 值
        /// </summary>
        /// <param name="name"></param>
        /// <param name="vs"></param>
		public static string Get(string name,StateBag vs)
		{
			try
			{
				// A missing key makes vs[name] null, and ToString then throws, which gives "".
				return vs[name].ToString().Trim();
			}
			catch(Exception ex)
			{
                DebugOut("Get ViewState string '" + name + "' Error: " + ex.Message);
				return "";
			}
		}

		/// <summary>
        /// 取 ViewState Bool 值
        /// </summary>
        /// <param name="name"></param>
        /// <param name="vs"></param>
        /// <returns></returns>
		public static bool GetBool(string name,StateBag vs)
		{
			try
			{
				string value=vs[name].ToString().Trim().ToLower();
				if(value == "true")
					return true;
				else
					return false;
			}
			catch(Exception ex)
			{
                DebugOut("Get ViewState bool '" + name + "' Error: " + ex.Message);
				return false;
			}
		}

		/// <summary>
        /// 取 ViewState Bool 值
        /// </summary>
        /// <param name="name"></param>
        /// <param name="vs"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
		public static bool GetBool(string name,StateBag vs,bool defaultValue)
		{
			try
			{
				string value=vs[name].ToString().Trim().ToLower();
				if(defaultValue)
				{
					if(value == "false")
						return false;
					else
						return true;
				}
				else
				{
					if(value == "true")
						return true;
					else
						return false;
				}
			}
			catch(Exception ex)
			{
                DebugOut("Get ViewState bool '" + name + "' Error: " + ex.Message);
				return defaultValue;
			}
		}

		/// <summary>
        /// 取 ViewState Int 值
        /// </summary>
        /// <param name="name"></param>
        /// <param name="vs"></param>
		public static int GetInt(string name,StateBag vs)
		{
			return GetInt(name,vs,0);
		}
		
		/// <summary>
        /// 取 ViewState Int 值
        /// </summary>
        /// <param name="name"></param>
        /// <param name="vs"></param>
        /// <param name="defaultValue"></param>
		public static int GetInt(string name,StateBag vs,int defaultValue)
		{
			try
			{
				// Unlike the NameValueCollection version, a missing key does throw here, at
				// ToString, so it does get defaultValue.
				string value=vs[name].ToString();
				return Convert.ToInt32(value);
			}
			catch(Exception ex)
			{
                DebugOut("Get ViewState int '" + name + "' Error: " + ex.Message);
				return defaultValue;
			}
		}

		/// <summary>
		/// 取 Session 值
		/// </summary>
        /// <param name="name"></param>
        /// <param name="s"></param>
		public static string Get(string name,System.Web.SessionState.HttpSessionState s)
		{
			string value="";
			try
			{
				value=s[name].ToString().Trim();
			}
			catch(Exception ex)
			{
                DebugOut("Get Session '" + name + "' Error: " + ex.Message);
			}
			return value;
		}

		/// <summary>
		/// 取 DataRow 值
		/// </summary>
        /// <param name="name"></param>
        /// <param name="dr"></param>
		public static string Get(string name,DataRow dr)
		{
			try
			{
				return dr[name].ToString().Trim();
			}
			catch(Exception ex)
			{
                DebugOut("Get DataRow[" + name + "] Error: " + ex.Message);
				return "";
			}
		}

		/// <summary>
		/// 取 StringDictionary 值
		/// </summary>
        /// <param name="name"></param>
        /// <param name="sd"></param>
		public static string Get(string name,StringDictionary sd)
		{
			try
			{
				// StringDictionary stores keys in lower case, so lowering name first keeps the
				// lookup consistent for any casing.
				if(name == "") return "";
				name=name.ToLower();
				if(sd[name] == null) return "";
				return sd[name].Trim();
			}
			catch(Exception ex)
			{
                DebugOut("Get StringDictionary[" + name + "] Error: " + ex.Message);
				return "";
			}
		}

		/// <summary>
		/// 取 NameValueCollection 值
		/// </summary>
        /// <param name="name"></param>
        /// <param name="col"></param>
		public static string Get(string name,NameValueCollection col)
		{
			try
			{
				if(name == "") return "";
				if(col[name] == null) return "";
				return col[name].Trim();
			}
			catch(Exception ex)
			{
                DebugOut("Get NameValueCollection[" + name + "] Error: " + ex.Message);
				return "";
			}
		}

		/// <summary>
        /// 取 NameValueCollection Bool 值
        /// </summary>
        /// <param name="name"></param>
        /// <param name="col"></param>
        /// <returns></returns>
		public static bool GetBool(string name,NameValueCollection col)
		{
			try
			{
				string value=col[name].Trim().ToLower();
				if(value == "true")
					return true;
				else
					return false;
			}
			catch(Exception ex)
			{
                DebugOut("Get ViewState bool '" + name + "' Error: " + ex.Message);
				return false;
			}
		}

		/// <summary>
        /// 取 NameValueCollection Bool 值
        /// </summary>
        /// <param name="name"></param>
        /// <param name="col"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
		public static bool GetBool(string name,NameValueCollection col,bool defaultValue)
		{
			try
			{
				string value=col[name].Trim().ToLower();
				if(defaultValue)
				{
					if(value == "false")
						return false;
					else
						return true;
				}
				else
				{
					if(value == "true")
						return true;
					else
						return false;
				}
			}
			catch(Exception ex)
			{
                DebugOut("Get ViewState bool '" + name + "' Error: " + ex.Message);
				return defaultValue;
			}
		}

		/// <summary>
        /// 取 NameValueCollection Int 值
        /// </summary>
        /// <param name="name"></param>
        /// <param name="col"></param>
		public static int GetInt(string name,NameValueCollection col)
		{
			return GetInt(name,col,0);
		}
		
		/// <summary>
        /// 取 NameValueCollection Int 值
        /// </summary>
        /// <param name="name"></param>
        /// <param name="col"></param>
        /// <param name="defaultValue"></param>
		public static int GetInt(string name,NameValueCollection col,int defaultValue)
		{
			try
			{
				// A missing key, like unparsable text, gives defaultValue.
				string value=col[name];
				return value==null ? defaultValue : Convert.ToInt32(value);
			}
			catch(Exception ex)
			{
                DebugOut("Get ViewState int '" + name + "' Error: " + ex.Message);
				return defaultValue;
			}
		}

		/// <summary>
		/// 将一个 string 类型的数据安全地转换为一个 System.Int32 类型值
		/// </summary>
		/// <param name="value">要转换的字符串</param>
		/// <returns>用 Int32 型返回转换后的结果。如果源值为非影响、空或非数字，返回 0。</returns>
		public static int ToInt32(string value)
		{
			try
			{
				// A null value gives 0 without any exception, while "" throws and takes the
				// fallback.
				return Convert.ToInt32(value);
			}
			catch(Exception ex)
			{
                DebugOut("转换“" + value + "”为 Int32 型，异常：" + ex.Message);
				return 0;
			}
		}

		/// <summary>
		/// 将一个 string 类型的数据安全地转换为一个 System.Int32 类型值
		/// </summary>
		/// <param name="value">要转换的字符串</param>
        /// <param name="defaultValue">默认值</param>
		/// <returns>用 Int32 型返回转换后的结果。如果源值为非影响、空或非数字，返回 defaultValue</returns>
		public static int ToInt32(string value,int defaultValue)
		{
			try
			{
				return value==null ? defaultValue : Convert.ToInt32(value);
			}
			catch(Exception ex)
			{
                DebugOut("转换“" + value + "”为 Int32 型，异常：" + ex.Message);
				return defaultValue;
			}
		}

		/// <summary>
		/// 将一个 string 类型的数据安全地转换为一个 System.Bool 类型值
		/// </summary>
        /// <param name="value"></param>
        /// <returns>用 Bool 型返回转换后的结果。如果源值为非影响、空或非字符串 true 或 false，返回 false。</returns>
		public static bool ToBool(string value)
		{
			try
			{
				// A null value throws at ToLower and is caught, returning false.
				if(value.ToLower() == "true")
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch(Exception ex)
			{
                DebugOut("Convert '" + value + "' to bool value error: " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// 将一个 string 类型的数据安全地转换为一个 System.Bool 类型值
		/// </summary>
        /// <param name="value"></param>
        /// <param name="defaultValue"></param>
        /// <returns>用 Bool 型返回转换后的结果。如果源值为非影响、空或非字符串 true 或 false，返回 defaultValue。</returns>
		public static bool ToBool(string value,bool defaultValue)
		{
			try
			{
				value=value.ToLower();
				if(defaultValue)
				{
					if(value == "false")
					{
						return false;
					}
					else
					{
						return true;
					}
				}
				else
				{
					if(value == "true")
					{
						return true;
					}
					else
					{
						return false;
					}
				}
			}
			catch(Exception ex)
			{
                DebugOut("Convert '" + value + "' to bool value error: " + ex.Message);
				return defaultValue;
			}
		}
		
		/// <summary>
        /// 格式化时间 string
        /// </summary>
        /// <param name="timeText">要格式化的时间，如 "2005-5-25 13:21:03"</param>
        /// <param name="formatText">格式化文本，如 "hh:nn"</param>
        /// <returns>如果成功则返回格式化后的时间文本，如 "21:03"。如果失败则返回 ""</returns>
		public static string TimeFormat(string timeText,string formatText)
		{
			try
            {
                // An empty string returns "" before DateTime.Parse is tried. Parse follows the
                // current culture, so an ambiguous text such as "5/6/2005" depends on the server
                // settings.
                if (timeText == "" || formatText == "")
                {
                    return "";
                }
				DateTime d=DateTime.Parse(timeText);
				return d.ToString(formatText);
            }
            catch(Exception ex)
            {
                DebugOut("时间文本的格式化出现异常：" + ex.Message);
                return "";
            }
		}

		/// <summary>
        /// 向 DataTable 中添加一列
        /// </summary>
        /// <param name="colName">要添加的列名</param>
        /// <param name="dt">DataTable</param>
		public static bool AddDataCol(string colName,DataTable dt)
		{
			try
			{
				// A duplicate column name makes Columns.Add throw, and the method then returns
				// false.
				if(dt == null || colName == "")
				{
					return false;
				}
                DataColumn dc=new DataColumn();
                dc.ColumnName=colName;
                dc.DataType=System.Type.GetType("System.String"); 
                dt.Columns.Add(dc);
                return true;
			}
			catch(Exception ex)
			{
                DebugOut("Add Data Col '" + colName + "' Error: " + ex.Message);
				return false;
			}
		}

        /// <summary>
        /// 创建一个用自定义列创建的DataTable
        /// </summary>
		public static DataTable CreateDataTableBy(string colNameList)
		{
			try
			{
				if(colNameList == "")
				{
					return null;
				}
				//取出列名存入
				string[] nameList=colNameList.Split(new char[]{','});
				// Split always returns at least one element, so this check never fires. Something
				// like ", ," yields a table with no columns, not null.
				if(nameList.Length <= 0)
				{
					return null;
				}
                string colName="";
				//创建临时 Table，添加列
                DataTable dt=new DataTable();
                for(int i=0;i<nameList.Length;i++)
                {
					colName=nameList[i].Trim();
					// Blank entries from stray commas are skipped, so "a,,b" gives two columns. A
					// repeated name throws and the whole call returns null.
					if(colName == "")
						continue;
                    DataColumn dc=new DataColumn();
                    dc.ColumnName=colName;
                    dc.DataType=System.Type.GetType("System.String"); 
                    dt.Columns.Add(dc);
                }
                return dt;
 			}
			catch(Exception ex)
			{
                DebugOut("Create DataTable By '" + colNameList + "' Error: " + ex.Message);
				return null;
			}
 		}

		/// <summary>
		/// 取一个唯一的字符串
		/// </summary>
		/// <returns></returns>
		private static Random rand=new Random();
		public static string UniqueValue
		{
			get
			{
				try
				{
					// Builds the value from the file time, then the millisecond, then a number
					// from 0 to 999. The shared Random is used by one request at a time.
					DateTime now=DateTime.Now;
					int randno;
					lock(rand) randno=rand.Next(1000);
					return now.ToFileTimeUtc().ToString()+now.Millisecond.ToString()+randno.ToString();
				}
				catch(Exception ex)
				{
                    DebugOut("Get Unique Value Error: " + ex.Message);
					return "";
				}
			}
		}


		/// <summary>
        /// 格式化 Alert 信息
        /// </summary>
        /// <param name="value"></param>
		public static string ConvertMsgForAlert(string value)
		{
			// Escapes backslashes, line breaks and "</" and replaces the ASCII double quote with a
			// full-width quote, so the text can go inside a double-quoted JavaScript string in a script block.
			value=value.Replace("\\","\\\\");
			value=value.Replace("\r","\\r");
			value=value.Replace("\n","\\n");
			value=value.Replace("</","<\\/");
			value=value.Replace("\"","＂");
			return value;
		}

		/// <summary>
        /// 验证输入是否符合某种格式
        /// </summary>
        /// <param name="text">要验证的文本</param>
        /// <param name="mode">验证模式｜名称｜标题</param>
        /// <returns></returns>
		public static bool Validate(string text,string mode)
		{
			if(text == "" || mode == "")
			{
				return false;
			}
			Regex rg;
			string pattern="";
			// Each known mode name picks a built-in pattern. Any other mode is treated as a
			// regular expression itself, matched case-insensitively. An invalid pattern returns
			// false.
			switch(mode.ToLower())
			{
				case "number":
					pattern=@"^-?[0-9]+(.[0-9]+)?$";
					rg=new Regex(pattern);
					return rg.IsMatch(text);
				case "name":
					pattern=@"^[a-zA-Z_]\w*$";
					rg=new Regex(pattern);
					return rg.IsMatch(text);
				case "title":
					// "title" and "filename" are deny lists: the text passes when none of the
					// listed characters, including a space, appears in it.
					pattern=@"[ <>\@()""\*%\$#\^]";
					rg=new Regex(pattern);
					return !(rg.IsMatch(text));
				case "filename":
					pattern=@"[\/ <>@()""^*?%$#:|]";
					rg=new Regex(pattern);
					return !(rg.IsMatch(text));
			}
			try
			{
				rg=new Regex(mode,RegexOptions.IgnoreCase);
			}
			catch
			{
				return false;
			}
			return rg.IsMatch(text);
		}
		/// <summary>
		/// Md5加密
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public static string MD5(string str)
		{
			string cl=str;
			string pwd="";

			System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();//实例化一个md5对像
			// 加密后是一个字节类型的数组，这里要注意编码UTF8/Unicode等的选择　
			byte[] s = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(cl));

			for (int i = 0; i < s.Length;i++)
			{
				// The "X" format does not pad, so bytes below 0x10 give one hex digit and the
				// result can be shorter than 32 characters. Any change here changes every stored
				// hash.
				pwd=pwd+s[i].ToString("X");
			}
			return pwd;
		}
		/// <summary>
		/// Sends text to an attached debugger via the Win32 OutputDebugString. Failures are
		/// swallowed so that logging never throws.
		/// </summary>
		public static void DebugOut(string strdbg)
		{
			try
			{
				OutputDebugString(strdbg);
			}
			catch(Exception ex)
			{
				ex.Message.ToString();
			}
		}
	}
}
