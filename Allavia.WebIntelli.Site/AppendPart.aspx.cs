/*
 * Renders a single part of a page on request, so it can be appended without reloading the whole
 * page. The code reads ctrlid, partname and pagepath from the request and finds the ctrl element
 * with that id in the page's ".define" XML. PartLoader then renders it into PartCase. Bad input or
 * an exception is answered with a plain line starting "error;".
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using SiteCore;
using Allavia.Quick;
using Allavia.WebIntelli.Common;
using Allavia.WebIntelli.Data;
using Allavia.WebIntelli.Site;

namespace Allavia.WebIntelli.Site
{
	public partial class AppendPart : System.Web.UI.Page
	{
		protected void Page_Load( object sender , EventArgs e )
		{
			try
			{
				string ctrlId = NowRequest.Get( "ctrlid" );
				string partName = NowRequest.Get( "partname" );
				string pagePath = NowRequest.Get( "pagepath" );

				Todo.DebugOut( "AppendPart CtrlId=" + ctrlId + " , PartName=" + partName + ", PagePath=" + pagePath );

				if( ctrlId == "" || pagePath == "" || partName == "" )
				{
					Response.Write( "error; 参数错误：CtrlId=" + HttpUtility.HtmlEncode( ctrlId ) + " , PartName=" + HttpUtility.HtmlEncode( partName ) + ", PagePath=" + HttpUtility.HtmlEncode( pagePath ) );
					Response.End();
					return;
				}
				
				// PartAccess reads hfPagePath, so parts loaded here read the requested page's
				// definition instead of this page's own.
				hfPagePath.Value = pagePath;
				string pdfFullPath = Server.MapPath( pagePath + ".define" );
				XmlDoc pdfDom = new XmlDoc( pdfFullPath );

				if( pdfDom.IsReady == false )
					return;

				XmlElem ctrlNd = pdfDom.GetElem( "//ctrl[@id=" + _XPathLiteral( ctrlId ) + "]" );
				if( ctrlNd == null )
					return;

				PartLoader partLder = new PartLoader( pagePath , this , true );
				int bottom;
				bool isGraphic;
				partLder.Load( ctrlNd , PartCase , out bottom , out isGraphic );

			}
			catch( Exception err )
			{
				Response.Write( "error; 未知异常: " + err.Message );
				Response.End();
			}
		}

		/// <summary>
		/// Builds an XPath string literal for any id. For example, a'b becomes "a'b", and a'b"c
		/// becomes concat('a',"'",'b"c').
		/// </summary>
		private static string _XPathLiteral( string value )
		{
			if( value.IndexOf( '\'' ) < 0 )
				return "'" + value + "'";
			if( value.IndexOf( '"' ) < 0 )
				return "\"" + value + "\"";
			return "concat('" + value.Replace( "'" , "',\"'\",'" ) + "')";
		}

	}
}
