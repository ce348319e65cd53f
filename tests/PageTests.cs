using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Allavia.Quick;
using Xunit;

namespace Tests
{
    /// Places the shipped part on DefaultSite's home page and binds it, as the page editor does.
    public static class HomePage
    {
        /// <summary>
        /// %5C is an encoded backslash, so the page path is ~\Default.aspx.
        /// </summary>
        public const string Query = "sitename=DefaultSite&pagepath=~%5CDefault.aspx";

        public static string Define(ProgramFixture app) { return File.ReadAllText(Path.Combine(app.WebRoot, "Default.aspx.define")); }

        /// The ctrl node of one placed part in the page's define file.
        public static string Ctrl(ProgramFixture app, string id)
        {
            // The lazy match stops at the first closing tag, so only this part's ctrl node is
            // taken, not every later part as well.
            Match m = Regex.Match(Define(app), "<ctrl id=\"" + id + "\"[\\s\\S]*?</ctrl>");
            // Empty when no part has this id.
            return m.Success ? m.Value : "";
        }

        public static string AddPart(Browser web)
        {
            // The reply is "ok;" followed by the new part's id, so the id starts at index 3.
            string reply = web.Get("Admin/PageEditOp.aspx?" + Query + "&optype=addctrl&partname=NewsList&panelid=partcase_1&idx=0");
            Assert.StartsWith("ok;", reply);
            return reply.Substring(3);
        }

        /// Binds the part to a new column made from its fields (the bind dialog's new-column button).
        public static void BindNewColumn(Browser web, string ctrlId, string column)
        {
            string dialog = "Admin/PartMgmt/BindContent.aspx?" + Query + "&ctrlid=" + ctrlId;
            // Post reopens the dialog on each call, so the confirm carries fresh view state while
            // the new column lives in the dialog's session between the two posts.
            web.Post(dialog, new Dictionary<string, string> { { "hfNewName", column }, { "hfNewTitle", column + "T" }, { "btnNewCol", "新建栏目" } });
            Assert.Contains("window.returnValue='ok;'", web.Post(dialog, new Dictionary<string, string> { { "btnConfirm", "确定" } }));
        }

        public static void AddRow(ProgramFixture app, string column, string title)
        {
            // The fixed old sys_opTime makes rows added here older than rows added through the
            // part's form, so the list puts those after the form's rows.
            SqlDbDo.RunCommand(app.SqlConn("DefaultSite"), "insert into " + column + " ( title, sys_opTime ) values ( '" + title + "', '2000-01-01 00:00:00' )");
        }
    }

    /// Site pages and parts: PageRender, PageEditOp, ~ap.aspx, page attributes, the page editor.
    [Collection("Program")]
    public class PageTests
    {
        private readonly ProgramFixture app;
        private readonly Browser web;
        public PageTests(ProgramFixture app) { this.app = app; web = new Browser(app.Base); }

        /// <summary>
        /// Reads accessCount from the define file.
        /// </summary>
        private int AccessCount() { return int.Parse(Regex.Match(HomePage.Define(app), "name=\"accessCount\" value=\"(\\d+)\"").Groups[1].Value); }

        [Fact]
        public void HomePageRendersHeadPanelsAndParts()
        {
            string id = HomePage.AddPart(web);
            int before = AccessCount();
            string html = web.Get("Default.aspx");
            // Each plain view adds one to accessCount in the define file.
            Assert.Equal(before + 1, AccessCount());
            Assert.Matches("<title>[^<]+</title>", html);
            Assert.Contains("<link href=\"css/common.css\" rel=\"stylesheet\"", html);
            Assert.Matches("<div id=\"partcase_1\"[^>]*><table id=\"P", html);
            // Each part sits in a table with id "P" plus its id; its CSS is scoped by that id.
            Assert.Contains("<table id=\"P" + id + "\" cellpadding=\"0\" cellspacing=\"0\"><tr><td><div>", html);
            Assert.Contains("#P" + id + " .news li{color:#808080;}", html);

            html = web.Get("Default.aspx?mode=edit");
            // Edit mode renders the page without counting an access, so the count stays one above
            // the start.
            Assert.Equal(before + 1, AccessCount());
            Assert.Contains("partId=\"" + id + "\" partName=\"NewsList\" partTitle=\"新闻列表\" partType=\"AspUcPart\" partFloat=\"False\"", html);

            // Each selector of a rule keeps to the part.
            string ctrl = HomePage.Ctrl(app, id), file = Path.Combine(app.WebRoot, "Default.aspx.define");
            // The define file is written directly to give the part's rule a selector list; each
            // selector gets the part's own prefix.
            File.WriteAllText(file, HomePage.Define(app).Replace(ctrl, ctrl.Replace(".news li{", ".news li, .news p{")));
            Assert.Contains("#P" + id + " .news li,#P" + id + " .news p{color:#808080;}", web.Get("Default.aspx"));
        }

        [Fact]
        public void PageEditOpPlacesMovesFloatsAndRemovesParts()
        {
            string op = "Admin/PageEditOp.aspx?" + HomePage.Query + "&optype=";
            string first = HomePage.AddPart(web), second = HomePage.AddPart(web);
            Assert.Contains("<partCss><![CDATA[.news{margin:0;padding:0 0 0 16px;}", HomePage.Ctrl(app, first));
            Assert.True(File.Exists(Path.Combine(app.WebRoot, "~parts", "NewsList", first + ".ascx")));
            Assert.Contains("partId=\"" + first + "\"", web.Get("~ap.aspx?ctrlid=" + first + "&partname=NewsList&pagepath=~/Default.aspx"));

            // A part placed at idx 0 goes before those already in the panel, so the second part
            // comes first.
            Assert.True(HomePage.Define(app).IndexOf(second) < HomePage.Define(app).IndexOf(first));
            // idx 2 is past both parts, so the moved part goes last.
            Assert.Equal("ok;" + second, web.Get(op + "movectrl&ctrlid=" + second + "&panelid=partcase_1&idx=2"));
            Assert.True(HomePage.Define(app).IndexOf(first) < HomePage.Define(app).IndexOf(second));

            Assert.Equal("ok;" + first, web.Get(op + "floatctrl&ctrlid=" + first + "&posx=10&posy=20&width=200&height=100"));
            Assert.Contains("<parame name=\"isFloat\" value=\"true\" />", HomePage.Ctrl(app, first));
            Assert.Equal("ok;" + first, web.Get(op + "movefloat&ctrlid=" + first + "&posx=30&posy=40"));
            Assert.Contains("<parame name=\"posX\" value=\"30\" />", HomePage.Ctrl(app, first));
            Assert.Equal("ok;" + first, web.Get(op + "endfloat&ctrlid=" + first));
            Assert.DoesNotContain("<parame name=\"isFloat\" value=\"true\" />", HomePage.Ctrl(app, first));
            Assert.Equal("ok;partcase_1", web.Get(op + "caseheight&partCase=partcase_1&height=300px"));
            Assert.Contains("<panel id=\"partcase_1\" height=\"300px\">", HomePage.Define(app));

            Assert.Equal("ok;" + second, web.Get(op + "remctrl&ctrlid=" + second));
            Assert.Equal("", HomePage.Ctrl(app, second));
            Assert.False(File.Exists(Path.Combine(app.WebRoot, "~parts", "NewsList", second + ".ascx")));
            // Without a ctrlid the operation answers "error;".
            Assert.StartsWith("error;", web.Get(op + "movectrl&panelid=partcase_1&idx=0"));
            Assert.StartsWith("error;", web.Get("~ap.aspx?partname=NewsList&pagepath=~/Default.aspx"));
            // The part name is HTML-encoded in the reply.
            Assert.Contains("PartName=&quot;x", web.Get("~ap.aspx?partname=%22x&pagepath=~/Default.aspx"));
            // A part that cannot be placed leaves no control in the page.
            Assert.StartsWith("error;", web.Get(op + "addctrl&partname=NoSuchPart&panelid=partcase_1&idx=0"));
            Assert.DoesNotContain("name=\"NoSuchPart\"", HomePage.Define(app));
        }

        [Fact]
        public void BoundPartListsRowsAndAddsOneThroughItsForm()
        {
            string id = HomePage.AddPart(web);
            HomePage.BindNewColumn(web, id, "pagenews");
            HomePage.AddRow(app, "pagenews", "older");
            string html = web.Get("Default.aspx");
            Assert.Contains("<li>older</li>", html);
            // The post goes back with this page's html so its view state matches; form fields are
            // named with the part id and "$".
            html = web.PostBack("Default.aspx", html, new Dictionary<string, string> { { id + "$tbTitle", "from the form" }, { id + "$btnAdd", "添加" } });
            // The form's row comes first, as the list shows newest first.
            Assert.Matches("<li>from the form</li>\\s*<li>older</li>", html);
            Assert.Equal(2, SqlDbDo.ReadToIntValue(app.SqlConn("DefaultSite"), "select count(*) from pagenews"));
            // A row hidden in the content list is left out of the site's page.
            SqlDbDo.RunCommand(app.SqlConn("DefaultSite"), "update pagenews set sys_hidden=-1 where title='older'");
            Assert.DoesNotContain("<li>older</li>", web.Get("Default.aspx"));
        }

        [Fact]
        public void PageAttributesShowInTheHead()
        {
            string dialog = "Admin/PageMgmt/PageAttributes.aspx?" + HomePage.Query;
            Assert.Contains("window.returnValue='ok;'", web.Post(dialog, new Dictionary<string, string> {
                { "tbTitleText", "Home Title" }, { "tbKeywords", "cms,sites" }, { "tbDescript", "A home page" }, { "tbBdBgColor", "eeeeee" },
                { "tbBgImg", "" }, { "lstBgImgRep", "1" }, { "tbThemeColor", "" }, { "btnConfirm", "确定" } }));
            string html = web.Get("Default.aspx");
            Assert.Contains("<title>Home Title</title>", html);
            Assert.Contains("<meta name=\"keywords\" content=\"cms,sites\"", html);
            Assert.Contains("<meta name=\"description\" content=\"A home page\"", html);
            Assert.Contains("body{background: #eeeeee", html);
            Assert.Contains("value=\"Home Title\"", web.Get(dialog));
        }

        [Fact]
        public void PageEditorAndStyleSheetPageCarryTheirAddresses()
        {
            string html = web.Get("Admin/WebSiteManage/MainPageEditor.aspx?sitename=DefaultSite&path=~%5CDefault.aspx");
            Assert.Contains("name=\"hfPagePath\" value=\"~\\Default.aspx\"", html);
            // Addresses carry the test port from ProgramFixture.
            Assert.Contains("name=\"hfSiteRootUrl\" value=\"http://127.0.0.1:" + ProgramFixture.WebPort + "/\"", html);
            Assert.Contains("name=\"hfFactoryRootUrl\" value=\"http://127.0.0.1:" + ProgramFixture.WebPort + "/Admin/\"", html);
            // The editor's script decorates the framed page and offers the toolbox's parts.
            Assert.Contains("function _PageFrame_DomLoaded()", html);
            Assert.Contains("<option value=\"NewsList\">新闻列表</option>", html);
            Assert.Contains("name=\"hfSiteRootUrl\" value=\"http://127.0.0.1:" + ProgramFixture.WebPort + "/\"",
                web.Get("Admin/WebSiteManage/CssEdit.aspx?sitename=DefaultSite&path=~%5Ccss%5Ccommon.css"));

            // A site made from the basic template has its own root under /cssite/.
            web.Get("Admin/SiteManage/SiteOp.aspx?optype=create&newname=cssite&newtitle=C&tempname=basic");
            html = web.Get("Admin/WebSiteManage/CssEdit.aspx?sitename=cssite&path=~%5Ccss%5Ccommon.css");
            Assert.Contains("name=\"hfPagePath\" value=\"~\\css\\common.css\"", html);
            Assert.Contains("name=\"hfSiteRootUrl\" value=\"http://127.0.0.1:" + ProgramFixture.WebPort + "/cssite/\"", html);
            Assert.Contains("name=\"hfSiteRootUrl\" value=\"http://127.0.0.1:" + ProgramFixture.WebPort + "/cssite/\"",
                web.Get("Admin/WebSiteManage/MainPageEditor.aspx?sitename=cssite&path=~%5CDefault.aspx"));
            // A missing style sheet gives this message instead of the editor.
            Assert.Contains("文件打开失败，未找到指定文件!", web.Get("Admin/WebSiteManage/CssEdit.aspx?sitename=cssite&path=~%5Cnone.css"));
        }
    }
}
