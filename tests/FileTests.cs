using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

namespace Tests
{
    /// Files of DefaultSite: trees, file and folder operations, upload, CSS/HTML edit, file picker.
    [Collection("Program")]
    public class FileTests
    {
        /// <summary>
        /// Shares the site with the other "Program" tests, so each test makes folders of its own
        /// names.
        /// </summary>
        private readonly ProgramFixture app;
        private readonly Browser web;
        public FileTests(ProgramFixture app) { this.app = app; web = new Browser(app.Base); }

        private string Op(string query) { return web.Get("Admin/File/Operate.aspx?sitename=DefaultSite&" + query); }
        /// <summary>
        /// A site path such as "css\\a.txt" is placed under the web root with '/' for each
        /// backslash.
        /// </summary>
        private string Full(string relative) { return Path.Combine(app.WebRoot, relative.Replace('\\', '/')); }
        /// <summary>
        /// Site paths hold "~" and backslashes and go into query strings escaped.
        /// </summary>
        private static string Enc(string path) { return System.Uri.EscapeDataString(path); }

        /// A new folder of the given name in the site root (the tree makes one, then renames it).
        private void NewFolder(string name)
        {
            Assert.Equal("ok;", Op("optype=addfolder&path=" + Enc("~\\")));
            // addfolder always makes a folder named 新建文件夹, so it is renamed at once to the wanted
            // name.
            Assert.Equal("ok;", Op("optype=renfolder&path=" + Enc("~\\新建文件夹\\") + "&newname=" + name));
        }

        [Fact]
        public void TreesListFoldersAndPagesWithoutSystemFolders()
        {
            string tree = web.Get("Admin/FileManage/FileTree.aspx?sitename=DefaultSite");
            Assert.Contains("<span id='~\\css\\' value = 'css'", tree);
            Assert.Contains("<span id='~\\Default.aspx' value='Default.aspx'", tree);
            // A folder's sub-tree URL holds its path with "*" for each backslash: "~\\css\\"
            // becomes "%7e*css*".
            Assert.Contains("data-url=\"FileTree.aspx?sitename=DefaultSite&path=%7e*css*\"", tree);
            foreach (string hidden in new[] { "Admin", "App_Data", "bin", "~PBT_Res", "~parts", "Web.config", "Default.aspx.define" })
                Assert.DoesNotContain("value='" + hidden + "'", tree.Replace("value = '", "value='"));
            Assert.Contains("<span id='~\\css\\common.css' value='common.css'", web.Get("Admin/FileManage/FileTree.aspx?sitename=DefaultSite&path=%7e*css*"));
            // A name with a quote stays text in the markup.
            File.WriteAllText(Full("css/it's.txt"), "");
            Assert.Contains("<span id='~\\css\\it&#39;s.txt' value='it&#39;s.txt'", web.Get("Admin/FileManage/FileTree.aspx?sitename=DefaultSite&path=%7e*css*"));
            File.Delete(Full("css/it's.txt"));

            string folders = web.Get("Admin/CommonUI/FileTree.aspx?sitename=DefaultSite&optype=foldertree");
            Assert.Contains("<span id='~\\css\\'", folders);
            Assert.DoesNotContain("common.css", folders);
            Assert.DoesNotContain("~PBT_Res", folders);
        }

        [Fact]
        public void FolderAndFileOperations()
        {
            NewFolder("ops1");
            // Every new folder gets a ~ap.aspx page.
            Assert.True(File.Exists(Full("ops1/~ap.aspx")));
            NewFolder("ops2");
            Assert.Equal("ok;", Op("optype=copyfolder&srcpath=" + Enc("~\\ops1\\") + "&dstpath=" + Enc("~\\ops2\\")));
            Assert.True(File.Exists(Full("ops2/ops1/~ap.aspx")));
            // A second paste onto the taken name makes the next free name.
            Assert.Equal("ok;", Op("optype=copyfolder&srcpath=" + Enc("~\\ops1\\") + "&dstpath=" + Enc("~\\ops2\\")));
            Assert.True(File.Exists(Full("ops2/ops2/~ap.aspx")));
            // A target outside the site is refused.
            Assert.StartsWith("error;", Op("optype=copyfolder&srcpath=" + Enc("~\\ops1\\") + "&dstpath=" + Enc("~\\..\\")));
            Assert.False(Directory.Exists("/ops1"));
            Assert.Equal("ok;", Op("optype=movefolder&srcpath=" + Enc("~\\ops2\\ops1\\") + "&dstpath=" + Enc("~\\ops1\\")));
            Assert.True(Directory.Exists(Full("ops1/ops1")));
            Assert.False(Directory.Exists(Full("ops2/ops1")));
            Assert.Equal("ok;", Op("optype=delfolder&path=" + Enc("~\\ops1\\ops1\\")));
            Assert.False(Directory.Exists(Full("ops1/ops1")));

            File.WriteAllText(Full("ops1/a.txt"), "text");
            Assert.Equal("ok;", Op("optype=copyfile&srcpath=" + Enc("~\\ops1\\a.txt") + "&dstpath=" + Enc("~\\ops2\\")));
            Assert.Equal("ok;", Op("optype=renfile&path=" + Enc("~\\ops2\\a.txt") + "&newname=b.txt"));
            Assert.Equal("ok;", Op("optype=movefile&srcpath=" + Enc("~\\ops2\\b.txt") + "&dstpath=" + Enc("~\\ops1\\")));
            Assert.Equal("text", File.ReadAllText(Full("ops1/b.txt")));
            Assert.False(File.Exists(Full("ops2/b.txt")));
            Assert.Equal("ok;", Op("optype=delfile&path=" + Enc("~\\ops1\\b.txt")));
            Assert.False(File.Exists(Full("ops1/b.txt")));
            // An unknown optype gives "error;".
            Assert.StartsWith("error;", Op("optype=nothing&path=" + Enc("~\\ops1\\")));
        }

        [Fact]
        public void PagesAreClonedRefreshedAndConvertedFromHtml()
        {
            string id = HomePage.AddPart(web);
            Assert.Equal("ok;", Op("optype=freshpage&path=" + Enc("~\\Default.aspx")));
            Assert.StartsWith("error;", Op("optype=freshpage&path=" + Enc("~\\none.aspx")));
            Assert.Equal("ok;", Op("optype=clonepage&path=" + Enc("~\\Default.aspx")));
            // Clones are named Default plus at least one more character before ".aspx.define". The
            // count is kept to compare after the failed clone.
            int clones = Directory.GetFiles(app.WebRoot, "Default?*.aspx.define").Length;
            Assert.NotEqual(0, clones);
            // A part whose file is missing makes the clone fail, and no page is left behind.
            string ascx = Full("~parts/NewsList/" + id + ".ascx");
            // The part's file is restored afterwards, since later tests use the same home page.
            byte[] kept = File.ReadAllBytes(ascx);
            File.Delete(ascx);
            Assert.StartsWith("error;", Op("optype=clonepage&path=" + Enc("~\\Default.aspx")));
            File.WriteAllBytes(ascx, kept);
            Assert.Equal(clones, Directory.GetFiles(app.WebRoot, "Default?*.aspx.define").Length);

            NewFolder("conv");
            string html = "<html><head><title>Converted</title><meta name=\"keywords\" content=\"k1\">"
                + "<script src=\"js/app.js\"></script><link href=\"../css/common.css\" rel=\"stylesheet\" type=\"text/css\" /></head>"
                + "<body><h1>Made from HTML</h1><div id=\"partcase_1\" runat=\"server\"></div></body></html>";
            web.Upload("Admin/FileManage/Upload.aspx?sitename=DefaultSite&dstpath=" + Enc("~\\conv\\"), web.Get("Admin/FileManage/Upload.aspx?sitename=DefaultSite&dstpath=" + Enc("~\\conv\\")),
                new Dictionary<string, string> { { "btnOK", "上传" } }, "FileUpload1", "page.htm", Encoding.ASCII.GetBytes(html));
            Assert.Equal("ok;", Op("optype=convert&path=" + Enc("~\\conv\\page.htm")));
            Assert.Contains("<panel id=\"partcase_1\"", File.ReadAllText(Full("conv/page.aspx.define")));
            // Script and style links become site paths from the page's folder: "js/app.js" in conv
            // gives "~/conv/js/app.js", and "../css/common.css" gives "~/css/common.css".
            Assert.Contains("js*~/conv/js/app.js|css*~/css/common.css", File.ReadAllText(Full("conv/page.aspx.define")));
            string page = web.Get("conv/page.aspx");
            Assert.Contains("<title>Converted</title>", page);
            Assert.Contains("<h1>Made from HTML</h1>", page);
            // The converted page renders the panel without runat.
            Assert.Contains("<div id=\"partcase_1\"></div>", page);
            // Only an HTML file converts; an .aspx page gives "error;".
            Assert.StartsWith("error;", Op("optype=convert&path=" + Enc("~\\conv\\~ap.aspx")));
        }

        [Fact]
        public void UploadStoresFilesAndUnpacksArchives()
        {
            NewFolder("upload1");
            string url = "Admin/FileManage/Upload.aspx?sitename=DefaultSite&dstpath=" + Enc("~\\upload1\\");
            Assert.Contains("window.returnValue = 'ok'", web.Upload(url, web.Get(url), new Dictionary<string, string> { { "btnOK", "上传" } }, "FileUpload1", "note.txt", Encoding.ASCII.GetBytes("hello")));
            Assert.Equal("hello", File.ReadAllText(Full("upload1/note.txt")));
            // Folders in the sent file name are left out: the file lands in the target folder only.
            File.WriteAllText(Full("victim.txt"), "original");
            web.Upload(url, web.Get(url), new Dictionary<string, string> { { "btnOK", "上传" } }, "FileUpload1", "../../../../victim.txt", Encoding.ASCII.GetBytes("uploaded"));
            Assert.Equal("original", File.ReadAllText(Full("victim.txt")));
            Assert.Equal("uploaded", File.ReadAllText(Full("upload1/victim.txt")));

            byte[] package = app.Package("upload", new Dictionary<string, string> { { "inner/x.txt", "packed" } });
            // With UploadCheck on, the archive is unpacked into the target folder and not kept
            // itself.
            web.Upload(url, web.Get(url), new Dictionary<string, string> { { "UploadCheck", "on" }, { "btnOK", "上传" } }, "FileUpload1", "p.rar", package);
            Assert.Equal("packed", File.ReadAllText(Full("upload1/inner/x.txt")));
            Assert.False(File.Exists(Full("upload1/p.rar")));
        }

        [Fact]
        public void CssAndHtmlEditorsLoadAndSave()
        {
            NewFolder("edit1");
            File.WriteAllText(Full("edit1/s.css"), "body{color:red;}");
            string css = "Admin/PageEdit/CssEdit.aspx?sitename=DefaultSite&path=" + Enc("~\\edit1\\s.css");
            string html = web.Get(css);
            Assert.Contains("body{color:red;}</textarea>", html);
            web.PostBack(css, html, new Dictionary<string, string> { { "tbFileContent", "body{color:blue;}" }, { "btnSave", "保存" } });
            Assert.Equal("body{color:blue;}", File.ReadAllText(Full("edit1/s.css")));

            File.WriteAllText(Full("edit1/p.htm"), "<p>old</p>");
            string code = "Admin/PageEdit/HtmlCode.aspx?sitename=DefaultSite&path=" + Enc("~\\edit1\\p.htm");
            html = web.Get(code);
            Assert.Contains("&lt;p&gt;old&lt;/p&gt;</textarea>", html);
            // The file is written from hfHtmlText, unescaped, not from tbFileContent, so "&" and
            // "%" reach the file as typed.
            web.PostBack(code, html, new Dictionary<string, string> { { "tbFileContent", "<p>new</p>" }, { "hfHtmlText", Enc("<p>new & 100%</p>") }, { "btnSave", "保存" } });
            Assert.Equal("<p>new & 100%</p>", File.ReadAllText(Full("edit1/p.htm")));
        }

        [Fact]
        public void FileSelectReturnsThePathAndStoresAnUpload()
        {
            string url = "Admin/CommonUI/FileSelect.aspx?sitename=DefaultSite";
            // The path is inside a script string, so each backslash is doubled.
            Assert.Contains("window.returnValue='~\\\\css\\\\common.css'", web.Post(url, new Dictionary<string, string> { { "tbSelect", "~\\css\\common.css" }, { "btnConfirm", "确定" } }));
            // With chkUpload on, tbSelect names the target folder, and the reply gives that folder
            // joined with the uploaded file's name.
            string reply = web.Upload(url, web.Get(url), new Dictionary<string, string> { { "tbSelect", "~\\css\\" }, { "chkUpload", "on" }, { "btnConfirm", "确定" } },
                "fuUpload", "logo.txt", Encoding.ASCII.GetBytes("logo"));
            Assert.Contains("window.returnValue='~\\\\css\\\\logo.txt'", reply);
            Assert.Equal("logo", File.ReadAllText(Full("css/logo.txt")));
        }

        [Fact]
        public void TestPageRefreshesPartStylesOrNamesTheWrongPage()
        {
            HomePage.AddPart(web);
            var form = new Dictionary<string, string> { { "tbSiteName", "DefaultSite" }, { "tbPagePath", "~\\Default.aspx" }, { "btnFresh", "刷新样式" } };
            // 路径成功 appears when the page's part styles are refreshed; a missing page gives 页面错误.
            Assert.Contains("路径成功", web.Post("Admin/CommonUI/test.aspx", form));
            form["tbPagePath"] = "~\\missing.aspx";
            Assert.Contains("页面错误", web.Post("Admin/CommonUI/test.aspx", form));
        }
    }
}
