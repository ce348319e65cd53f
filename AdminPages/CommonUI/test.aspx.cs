/*
 * A test page. On load it splits a fixed path with mixed and repeated separators into parent path,
 * name and extension and shows them in a browser alert; a button refreshes the control styles of
 * one page of a named site. The path helpers first collapse runs of '/' and '\' into one backslash
 * with regularRg. They then try file1Rg for a name with an extension, and file2Rg for a name with
 * no dot.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text.RegularExpressions;
using Allavia.WebIntelli.Core;
public partial class CommonUI_test : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string path = @"e:\~asdfasfa\/\/adfasfafas\\\asdfas.aspx.dd";
        string parentPath, mainName, extension;
        string fPath = GetPath(path,out parentPath, out mainName, out extension);
        // parentPath's backslashes are swapped for '|' before it goes into the JavaScript string
        // literal, where a backslash would start an escape sequence.
        fPath = fPath.Replace("\\", "|");
        parentPath = parentPath.Replace("\\", "|");
        Response.Write("<script type='text/javascript'>alert('path=" + path + ";  pp=" + parentPath + ";  n=" + mainName + ";  ex=" + extension + ";  ')</script>");
    }
    protected void Button1_Click(object sender, EventArgs e)
    {
       
    }

    #region 获取分离文件的路径、名称等信息
    public static string GetParentPath(string filePath)
    {
        filePath = regularRg.Replace(filePath, "\\");
        Match m = file1Rg.Match(filePath);
        if (m.Success)
            return m.Groups[1].Value;
        m = file2Rg.Match(filePath);
        if (!m.Success)
            return "";
        return m.Groups[1].Value;
    }
    /// <summary>
    /// Unlike GetParentPath it does not collapse separators first, so a path with forward slashes
    /// or repeated backslashes is matched as given.
    /// </summary>
    public static string GetMainName(string filePath)
    {
        Match m = file1Rg.Match(filePath);
        if (m.Success)
            return m.Groups[2].Value;
        m = file2Rg.Match(filePath);
        if (!m.Success)
            return "";
        return m.Groups[2].Value;
    }
    /// <summary>
    /// Only file1Rg is tried, so a dotless name such as "README" yields "".
    /// </summary>
    public static string GetExtension(string filePath)
    {
        Match m = file1Rg.Match(filePath);
        if (!m.Success)
            return "";
        return m.Groups[3].Value;
    }

    /// <summary>
    /// Example: the test path "e:\~asdfasfa\/\/adfasfafas\\\asdfas.aspx.dd" becomes
    /// "e:\~asdfasfa\adfasfafas\asdfas.aspx.dd". It splits into parent "e:\~asdfasfa\adfasfafas\",
    /// name "asdfas.aspx" and extension "dd". The normalized path is returned, or "" with all three
    /// outputs empty when neither pattern matches.
    /// </summary>
    public static string GetPath(string srcFilePath, out string parentPath, out string mainName, out string extension)
    {
        parentPath = "";
        mainName = "";
        extension = "";
        srcFilePath = regularRg.Replace(srcFilePath, "\\");

        Match m = file1Rg.Match(srcFilePath);
        if (m.Success)
        {
            parentPath = m.Groups[1].Value;
            mainName = m.Groups[2].Value;
            extension = m.Groups[3].Value;
            return srcFilePath;
        }

        m = file2Rg.Match(srcFilePath);
        if (!m.Success)
            return "";
        parentPath = m.Groups[1].Value;
        mainName = m.Groups[2].Value;
        return srcFilePath;
    }
    #endregion

    protected void btnFresh_Click(object sender, EventArgs e)
    {
        lbResult.Text = "";
        string site = tbSiteName.Text.Trim();
        string path = tbPagePath.Text.Trim();
        // If either box is empty, nothing happens beyond clearing the result label.
        if (site != "" && path != "")
        {
            // The site is looked up by name, then the page by its path within that site's files.
            // Either lookup failing stops with its own message.
            WebSite webSite = SiteManage.Sites[site];
            if (webSite == null)
            {
                lbResult.Text = "站点错误";
                return;
            }
            WebPage webPage = webSite.Files[path];
            if (webPage == null)
            {
                lbResult.Text = "页面错误";
                return;
            }
            // The boolean returned by FreshAllCtrlStyle picks the success or failure text.
            if (webPage.FreshAllCtrlStyle())
            {
                lbResult.Text = "路径成功";
                return;
            }
            else
            {
                lbResult.Text = "路径失败";
            }
        }
    }

    /// <summary>
    /// The parent group is greedy, so it ends at the last backslash. The name may contain dots but
    /// the extension may not, so the split falls on the last dot. A name that starts or ends with a
    /// dot, such as ".config" or "a.", matches neither this pattern nor file2Rg.
    /// </summary>
    private static readonly Regex file1Rg = new Regex(@"^(.*\\)?([^\\\/\.][^\\\/]*)\.([^\\\/\.]+)$", RegexOptions.Compiled);
    private static readonly Regex file2Rg = new Regex(@"^(.*\\)?([^\\\/\.][^\\\/\.]*)$", RegexOptions.Compiled);

    /// <summary>
    /// Turns "a//b\\\c" into "a\b\c", so the patterns only need to handle single backslashes.
    /// </summary>
    private static readonly Regex regularRg = new Regex(@"[\/\\]+", RegexOptions.Compiled);
}
