/*
 * Applies one field operation, hidefield, delfield or textindex, to a column and replies with
 * plain text: "ok;" or "error; " plus a message. Response.End in finally ends the response after
 * either reply. All four request values must be non-empty and the site and column must resolve;
 * otherwise an exception routes to the error reply. The operation methods return nothing that is
 * checked here, so only an exception from them produces an error.
 */
using Allavia.Quick;
using System;


/// <summary>
/// 栏目字段操纵界面
/// </summary>
public partial class ColumnManage_FieldOperate : System.Web.UI.Page
{
    private string siteName;
    private string colName;
    private string fieldName;
    private string opType;

    protected void Page_Load(object sender, EventArgs e)
    {
        opType = NowRequest.Get("opType",true);
        siteName = NowRequest.Get("sitename");
        colName = NowRequest.Get("colname");
        fieldName= NowRequest.Get("fieldname");
        try
        {
            if (string.IsNullOrEmpty(opType) || string.IsNullOrEmpty(siteName) || string.IsNullOrEmpty(colName) || string.IsNullOrEmpty(fieldName))
            {
                throw new Exception("栏目操作出错，参数错误!");
            }
            //获得站点对象
            Allavia.WebIntelli.Core.WebSite site = Allavia.WebIntelli.Core.SiteManage.Sites[siteName];
            if (site == null)
            {
                throw new Exception("栏目操作出错，没有找到站点!");
            }
            //获得栏目对象
            Allavia.WebIntelli.Core.Column col = site.Columns[colName];
            if (col == null)
            {
                throw new Exception("栏目操作出错，没有找到栏目!");
            }

            // An unmatched optype runs no operation but still replies "ok;".
            switch (opType)
            {
                case "hidefield":
                    col.HideField(colName, fieldName);
                    break;
                case "delfield":
                    col.DeleteField(colName, fieldName);
                    break;
                case "textindex":
                    col.SetFieldNameIndex(colName, fieldName);
                    break;
            }
            Response.Write("ok;");
        }
        catch (InnerAppExp innerEx)
        {
            Response.Write("error; " + innerEx.Output);
        }
        catch (Exception ex)
        {
            Response.Write("error; " + ex.Message);
        }
        finally
        {
            Response.End();
        }
    }
}
