/*
 * Rewrites link paths found in pages. It recognises protocol links (a scheme followed by slashes),
 * site paths starting "~/" and part paths starting "$/", and treats everything else as
 * page-relative. BySiteVirPath and ByPartVirPath turn virtual paths into "../" chains based on the
 * depth of the page's virtual path, caching that prefix in a ref string so later calls for the
 * same page skip the count. ToSiteVirPath goes the other way. ByAutoPage tries the protocol form,
 * then the site form, then the page-relative form.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using ElviBex;

namespace CommonCore
{
	// 将 可以被网页识别的各种路径 转化为 相对路径
	public class MappingPath
	{
		// 如果是协议链接，以这个正则式匹配并替换映射为 真实路径
		static Regex protocolRg = new Regex( @"^([a-zA-Z][\w]*:)[\\\/]{1,}(.*)$" );

		public static bool ByProtocol( out string dstUrl, string srcPath )
		{
			dstUrl = "";

			Match m = protocolRg.Match( srcPath );
			if( !m.Success )
			{
				return false;
			}

			string prefix = m.Groups[1].Value;
			string suffix = m.Groups[2].Value;
			FileDo.RegularPath( ref suffix, false );

			dstUrl = prefix + "//" + suffix;
			return true;
		}

#region SiteVirPath
		// 如果是站点虚拟路径，以这个正则式匹配
		static Regex sitevirRg = new Regex( @"^(~\/)(.*)$" );

		// 虚拟路径 ==> 真实路径，站点前提
		// 参数 siteRalPath  此为当前页面下的替代前缀，下次传递此值就不用重新计算此值，根据pageVirPath ! 以提高运行效率
		public static bool BySiteVirPath( out string dstUrl, string srcPath, string pageVirPath, ref string siteRelPath )
		{
			dstUrl = "";

			Match m = sitevirRg.Match( srcPath );
			if( !m.Success )
			{
				return false;
			}

			string suffix = m.Groups[2].Value;

			// An empty cache triggers a recount: depth is the number of separator runs in
			// pageVirPath minus one. "~/a/b/index.aspx" has three, so the prefix is "../../", and
			// "~/img/x.gif" maps to "../../img/x.gif".
			if (siteRelPath == "")
			{
				dstUrl = srcPath;

				MatchCollection mc = slashRg.Matches( pageVirPath );
				if (mc == null || mc.Count < 1)
				{
					// A page path with no separators returns srcPath unchanged and leaves the
					// cache empty.
					return true;
				}

				StringBuilder sb = new StringBuilder( 30 );
				int count = mc.Count - 1;
				for (int i = 0; i < count; i++)
				{
					sb.Append( "../" );
				}

				siteRelPath = sb.ToString();

				if (siteRelPath == "")
				{
					// "*" marks a page at the site root, where the suffix is used bare and the
					// cache no longer reads as empty.
					siteRelPath = "*";
				}
			}

			if (siteRelPath == "*")
			{
				dstUrl = suffix;
			}
			else
			{
				dstUrl = siteRelPath + suffix;
			}

			Todo.DebugOut( "[ConvertUrl.BySiteVirPath]   srcPath=" + srcPath + "    dstUrl=" + dstUrl );
			return true;
		}

		// 真实路径 ==> 虚拟路径，站点前提
		// 参数 pageVirPath 当前页面的虚拟路径 ~\aaa\bbb\index.aspx

		static Regex pageRelRg1 = new Regex( @"^(?:\./)?(\.\./)*((?:[^\/]+/)*.*)$", RegexOptions.Compiled );
		static Regex siteVirRg1 = new Regex( @"^(?:~/)(([^\/]+/)*)", RegexOptions.Compiled );
		static Regex slashRg = new Regex( @"[\/\\]+", RegexOptions.Compiled );

		/// <summary>
		/// Example: page "~/a/b/index.aspx" and "../c.gif" give relCount 1, captures "a/" and "b/",
		/// and dirIndex 1, so the result is "~/a/c.gif". More "../" than directories returns
		/// srcPath unchanged.
		/// </summary>
		public static string ToSiteVirPath( string srcPath, string pageVirPath )
		{
			string dstUrl = "";

			// 1. 如果是协议链接，不转换
			if (ByProtocol( out dstUrl, srcPath ))
			{
				return dstUrl;
			}

			// 2.  全部正规化( 主要是反斜线 和 三个以上斜线的情况 )
			FileDo.RegularPath( ref srcPath, false );

			// 相对路径 分为： ../../aaa,    ./aa.aspx,   cc.aspx   ( ../ ./ 可以下面一起匹配, xx/ 分开 )
			Match pageRelM = pageRelRg1.Match( srcPath );
			if( !pageRelM.Success || pageRelM.Groups.Count < 2  )
			{
				return srcPath;
			}
			// relCount is the number of "../" (each one a capture of group 1), srcSuff what follows.
			int relCount = pageRelM.Groups[1].Captures.Count;
			string srcSuff = pageRelM.Groups[2].Value.Trim();

			// 实际相对路径， 去除问题前字符
			FileDo.RegularPath( ref pageVirPath, false );

			// 获取站点虚拟路径
			Match siteVirM = siteVirRg1.Match( pageVirPath );
			if( !siteVirM.Success || siteVirM.Groups.Count < 3 )
			{
				return srcPath;
			}

			int capCount = siteVirM.Groups[2].Captures.Count;
			string dirPrefix = siteVirM.Groups[1].Value;

			int dirIndex = capCount - relCount;
			if( dirIndex < 0 )
			{
				return srcPath;
			}

			if( dirIndex == 0 )
			{
				return "~/" + srcSuff;
			}

			// 请求需要返回上级文件的路径， 只需要第一个目录前缀
			if( relCount == 0 )
			{
				return "~/" + dirPrefix + srcSuff;
			}

			// dstDir 是即将返回的目录
			int dirDstlen = siteVirM.Groups[2].Captures[dirIndex-1].Index + siteVirM.Groups[2].Captures[dirIndex-1].Length - 2;
			return "~/" + dirPrefix.Substring( 0, dirDstlen ) + srcSuff;
		}

#endregion

#region PartVirPath
		// 如果是栏目部件虚拟路径，以这个正则式匹配
		static Regex partvirRg = new Regex( @"^(\$\/)(.*)$" );

		// 虚拟路径 ==> 真实路径，栏目部件前提
		public static bool ByPartVirPath( out string dstUrl, string srcPath, string pageVirPath, string partName, ref string partRelPath )
		{
			dstUrl = "";

			Match m = partvirRg.Match( srcPath );
			if( !m.Success )
			{
				return false;
			}

			string suffix = m.Groups[2].Value;

			if (partRelPath == "")
			{
				dstUrl = srcPath;

				MatchCollection mc = slashRg.Matches( pageVirPath );
				if (mc == null || mc.Count < 1 )
				{
					return true;
				}

				StringBuilder sb = new StringBuilder( 30 );
				int count = mc.Count - 1;

				for (int i = 0; i < count; i++)
				{
					sb.Append( "../" );
				}

				// Example: page "~/a/index.aspx", part "news" and "$/p.gif" give
				// "../~parts/news/p.gif".
				sb.Append( "~parts/" );
				sb.Append( partName + "/");

				partRelPath = sb.ToString();

				if (partRelPath == "")
				{
					partRelPath = "*";
				}
			}

			if (partRelPath == "*")
			{
				dstUrl = suffix;
			}
			else
			{
				dstUrl = partRelPath + suffix;
			}

			Todo.DebugOut( "[ConvertUrl.ByPartVirPath]   srcPath=" + srcPath + "    dstUrl=" + dstUrl );
			return true;
		}

		#endregion

#region PageRelPath
		/// <summary>
		/// The last alternative can match zero characters, so IsMatch succeeds on any input.
		/// </summary>
		static Regex pagerelRg = new Regex( @"^(../|./|[^\\\/\$\~\<\>]*)" );
		// 相对路径不做转换
		public static bool ByPageRelPath( out string dstUrl, string srcPath )
		{
			dstUrl = "";
			if (!pagerelRg.IsMatch( srcPath ))
			{
				return false;
			}

			// "#" maps to an empty link; every other path is returned as given.
			if (srcPath == "#")
			{
				dstUrl = "";
			}
			else
			{
				dstUrl = srcPath;
			}

			return true;
		}
#endregion


		// 自动识别 srcPath 链接的格式
		// 参数 siteRalPath  此为当前页面下的替代前缀，下次传递此值就不用重新计算此值，根据pageVirPath ! 以提高运行效率
		public static string ByAutoPage( string srcPath, string pageVirPath, ref string pageRelPath )
		{
			// The cache is shared with the caller across calls for one page. Protocol links are
			// tested before normalisation, and "$/" paths are not handled here.
			string dstUrl = "";

			if (ByProtocol( out dstUrl, srcPath ))
			{
				return dstUrl;
			}

			FileDo.RegularPath( ref srcPath, false );

			if (BySiteVirPath( out dstUrl, srcPath, pageVirPath, ref pageRelPath ))
			{
				return dstUrl;
			}

			if (ByPageRelPath( out dstUrl, srcPath ))
			{
				return dstUrl;
			}

			return srcPath;
		}


		// 自动识别 srcPath 链接的格式, 对于循环，还是使用上一个方法为好
		public static string ByAutoPage( string srcPath, string pageVirPath )
		{
			string dstUrl = "";
			// A fresh cache means the depth is recounted on every call.
			string pageRelPath = "";

			if (ByProtocol( out dstUrl, srcPath ))
			{
				return dstUrl;
			}

			FileDo.RegularPath( ref srcPath, false );

			if (BySiteVirPath( out dstUrl, srcPath, pageVirPath, ref pageRelPath ))
			{
				return dstUrl;
			}

			if (ByPageRelPath( out dstUrl, srcPath ))
			{
				return dstUrl;
			}

			return srcPath;
		}

	}
}
