/*
 * Serves a site's file tree in one of three modes chosen by query parameters: a folder tree, a
 * subtree for a given path written straight to the response, or the full root tree. A static
 * table, built once per application domain, pairs file extensions with a click handler and an
 * icon. On every request the page passes that table and the site to a FileTreeView that renders
 * the markup.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Allavia.WebIntelli.Core;
using Allavia.Quick;

public partial class CommonUI_FileTree : System.Web.UI.Page
{
    /// <summary>
    /// Shared by all requests; in this code only the static constructor writes it, and afterwards
    /// it is only read.
    /// </summary>
    private static Dictionary<string, FileType> _types;
    static CommonUI_FileTree()
    {
        _types = new Dictionary<string, FileType>();
        // Keys are extensions with their leading dot. Dictionary.Add throws on a duplicate key,
        // which would fail the type initializer and make the page class unusable, so each key must
        // appear once.
        _types.Add(".htm", new FileType("onclick='FileClick(this);' ", "category.gif"));
        _types.Add(".html", new FileType("onclick='FileClick(this);' ", "category.gif"));
        _types.Add(".aspx", new FileType("onclick='FileClick(this);' ", "aspx.gif"));
        _types.Add(".css", new FileType("onclick='FileClick(this);' ", "file_css.gif"));
        _types.Add(".js", new FileType("onclick='FileClick(this);' ", "js.gif"));
        _types.Add(".gif", new FileType("onclick='FileClick(this);' ", "file_pictures.gif"));
        _types.Add(".jpg", new FileType("onclick='FileClick(this);' ", "file_pictures.gif"));
        _types.Add(".jpeg", new FileType("onclick='FileClick(this);' ", "file_pictures.gif"));
        _types.Add(".swf", new FileType("onclick='FileClick(this);' ", "file_images.gif"));
        _types.Add(".wma", new FileType("onclick='FileClick(this);' ", "file_video.gif"));
        _types.Add(".wmv", new FileType("onclick='FileClick(this);' ", "file_video.gif"));
        _types.Add(".txt", new FileType("onclick='FileClick(this);' ", "file_text.gif"));
        _types.Add(".rar", new FileType("onclick='FileClick(this);' ", "file_rar.gif"));
        _types.Add(".zip", new FileType("onclick='FileClick(this);' ", "file_rar.gif"));
        // These entries use the single-boolean FileType constructor instead of a click handler and
        // icon.
        _types.Add(".config", new FileType(true));
        _types.Add(".define", new FileType(true));
        _types.Add(".db", new FileType(true));
        _types.Add(".dll", new FileType(true));
        // The underscore keys hold the default, folder and site-root entries and cannot clash with
        // extension keys, which all begin with a dot.
        _types.Add("_default", new FileType("onclick='FileClick(this);' ", "file_unkonw.gif"));
        _types.Add("_folder", new FileType("onclick='FolderClick(this);' ", "Folder.gif"));
        _types.Add("_root", new FileType("onclick='FolderClick(this);' ", "Site_Run.gif"));
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        string siteName = NowRequest.Get("sitename");
        string path = NowRequest.Get("path");
        string opType = NowRequest.Get("optype",true);
        
        bool opSubTree = false;
        bool opFolderTree = false;
        if (string.IsNullOrEmpty(siteName))
            return;
        // foldertree takes precedence: when path is also given, the folder tree is rendered and
        // path is ignored.
        if (opType == "foldertree")
            opFolderTree = true;
        if (!string.IsNullOrEmpty(path))
        {
            opSubTree = true;
        }
        WebSite webSite = SiteManage.Sites[siteName];
        if (webSite == null)
            return;
        FileTreeView treeView = new FileTreeView(webSite, _types);
        if (opFolderTree)
        {
            hfSiteUrl.Value = webSite.FullUrl;
            liTreeView.Text = treeView.OutFolderTree();
        }
        else if (opSubTree)
        {
            // The subtree goes out as a bare fragment. No-cache headers make each request for a
            // path return fresh content, and Response.End keeps the page markup out of the
            // response.
            Response.AddHeader("pragma", "no-cache");
            Response.AddHeader("cache-control", "private");
            Response.CacheControl = "no-cache";
            Response.Write(treeView.OutputSubTree(path));
            Response.End();
        }
        else
        {
            hfSiteUrl.Value = webSite.FullUrl;
            liTreeView.Text = treeView.OutputRootTree();
        }
    }
}
