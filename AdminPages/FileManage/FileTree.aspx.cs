/*
 * Serves a site's file tree in two modes chosen by the query string: the whole root tree placed
 * into this page, or a bare fragment for one path written straight to the response. A static
 * table, built once per application domain, maps file extensions and three special keys to
 * client-side event attributes and icon names. Each request hands that table and the resolved site
 * to FileTreeView, which produces the markup.
 */
using System;
using System.Collections.Generic;
using Allavia.Quick;
using Allavia.WebIntelli.Core;
using Allavia.WebIntelli.Common;

public partial class FileManage_FileTree : System.Web.UI.Page
{
    /// <summary>
    /// Shared by every request and only read after the static constructor; the underscore-prefixed
    /// keys cannot clash with extension keys, which all start with a dot.
    /// </summary>
    private static Dictionary<string, FileType> _types;

    static FileManage_FileTree()
    {
        // Uses the default case-sensitive comparer, so a lookup only matches when it has the same
        // letter case as these keys.
        _types = new Dictionary<string, FileType>();
        _types.Add("_root", new FileType("oncontextmenu='return ShowMenu(RootMenu);' "
            , "Site_Run.gif"));
        _types.Add("_folder", new FileType("oncontextmenu='return ShowMenu(FolderMenu);' "
            , "Folder.gif"));
        _types.Add("_default", new FileType("oncontextmenu='return ShowMenu(CommonMenu);' "
            , "file_unkonw.gif"));
        // .htm and .html need separate but identical entries, because Add throws on a repeated key
        // and a throw here would leave the whole page type unusable.
        _types.Add(".htm", new FileType("oncontextmenu='return ShowMenu(HtmlMenu);' ondblclick='File_OnDblClick(\"HtmlEdit\");' "
            , "category.gif"));
        _types.Add(".html", new FileType("oncontextmenu='return ShowMenu(HtmlMenu);' ondblclick='File_OnDblClick(\"HtmlEdit\");' "
            , "category.gif"));
        _types.Add(".aspx", new FileType("oncontextmenu='return ShowMenu(PageMenu);' ondblclick='File_OnDblClick(\"PageEdit\");' "
            , "aspx.gif"));
        _types.Add(".css", new FileType("oncontextmenu='return ShowMenu(CssMenu);' ondblclick='File_OnDblClick(\"CssEdit\");' "
            , "file_css.gif"));
        _types.Add(".js", new FileType("oncontextmenu='return ShowMenu(CommonMenu);' "
            , "js.gif"));
        _types.Add(".gif", new FileType("oncontextmenu='return ShowMenu(CommonMenu);' "
            , "file_pictures.gif"));
        _types.Add(".jpg", new FileType("oncontextmenu='return ShowMenu(CommonMenu);' "
            , "file_pictures.gif"));
        _types.Add(".jpeg", new FileType("oncontextmenu='return ShowMenu(CommonMenu);' "
            , "file_pictures.gif"));
        _types.Add(".swf", new FileType("oncontextmenu='return ShowMenu(CommonMenu);' "
            , "file_images.gif"));
        _types.Add(".wma", new FileType("oncontextmenu='return ShowMenu(CommonMenu);' "
            , "file_video.gif"));
        _types.Add(".wmv", new FileType("oncontextmenu='return ShowMenu(CommonMenu);' "
            , "file_video.gif"));
        _types.Add(".txt", new FileType("oncontextmenu='return ShowMenu(CommonMenu);' "
            , "file_text.gif"));
        _types.Add(".rar", new FileType("oncontextmenu='return ShowMenu(CommonMenu);' "
            , "file_rar.gif"));
        _types.Add(".zip", new FileType("oncontextmenu='return ShowMenu(CommonMenu);' "
            , "file_rar.gif"));

        //定义不可见文件
        _types.Add(".config", new FileType(true));
        _types.Add(".define", new FileType(true));
        _types.Add(".db", new FileType(true));
        _types.Add(".dll", new FileType(true));
    }

    /// <summary>
    /// A request with a path returns only that subtree; one without a path fills the hidden field
    /// and literal with the site URL and root tree. A missing site name or an unknown site returns
    /// early and leaves those controls untouched.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        string siteName = NowRequest.Get("sitename");
        string path = NowRequest.Get("path");
        bool isOutSub = false;
        if (string.IsNullOrEmpty(siteName))
            return;
        // Any non-empty path selects fragment mode; its content is not checked here.
        if (!string.IsNullOrEmpty(path))
            isOutSub = true;
        WebSite site = SiteManage.Sites[siteName];
        if (site == null)
            return;

        FileTreeView fv = new FileTreeView(site, _types);
        if (isOutSub)
        {
            // These headers stop browser and proxy caching, so expanding the same folder again
            // fetches its current contents.
            Response.AddHeader("pragma", "no-cache");
            Response.AddHeader("cache-control", "private");
            Response.CacheControl = "no-cache";

            Response.Write(fv.OutputSubTree(path));
            // Ends the request so none of the page's own markup follows the fragment.
            Response.End();
        }
        else
        {
            hfSiteUrl.Value = site.FullUrl;
            liTreeView.Text = fv.OutputRootTree();
        }
    }
}
