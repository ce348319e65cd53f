using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Tests
{
    /// The part dialogs: settings, style and border, float, advanced view, content binding, templates.
    [Collection("Program")]
    public class PartDialogTests
    {
        private readonly ProgramFixture app;
        private readonly Browser web;
        public PartDialogTests(ProgramFixture app) { this.app = app; web = new Browser(app.Base); }

        /// <summary>
        /// Every dialog takes the home page query and the part id.
        /// </summary>
        private string Dialog(string page, string id) { return "Admin/" + page + ".aspx?" + HomePage.Query + "&ctrlid=" + id; }

        [Fact]
        public void SettingsShowAndSaveAndThePageFollows()
        {
            string id = HomePage.AddPart(web);
            HomePage.BindNewColumn(web, id, "setnews");
            // Three rows with a count of 2 show whether the setting limits the list.
            for (int i = 1; i <= 3; i++) HomePage.AddRow(app, "setnews", "row" + i);
            Assert.Contains("name=\"ctrl_count\" id=\"ctrl_count\" class=\"Integer\"", web.Get(Dialog("PartConfig/Setting", id)));
            // Before saving, the field shows the part's default count of 5.
            Assert.Contains("value=\"5\" name=\"ctrl_count\"", web.Get(Dialog("PartConfig/Setting", id)));
            // The Setting dialog answers "OK;" in upper case, unlike the other dialogs.
            Assert.Contains("window.returnValue='OK;'", web.Post(Dialog("PartConfig/Setting", id), new Dictionary<string, string> { { "ctrl_count", "2" }, { "btnConfirm", "确定" } }));
            Assert.Contains("<setting name=\"count\" title=\"显示条数\" type=\"Integer\" value=\"2\" />", HomePage.Ctrl(app, id));
            // The page's label shows the saved count.
            Assert.Contains("<span id=\"" + id + "_lbCount\">2</span>", web.Get("Default.aspx"));
        }

        [Fact]
        public void StyleWritesBorderWithTitleAndLinkAndRecoloursTheGif()
        {
            string id = HomePage.AddPart(web);
            Assert.Contains("window.returnValue='ok;'", web.Post(Dialog("PartConfig/Style", id), new Dictionary<string, string> {
                { "hfBdTemp", "simple" }, { "hfBdColor", "00aa00" }, { "hfSyTemp", "default" }, { "tbTitleText", "Latest" },
                { "lstMoreLinkMode", "2" }, { "tbMoreLinkShowText", "More" }, { "tbMoreLinkUrl", "http://example.invalid/more" },
                { "tbMarginTop", "2" }, { "tbMarginLeft", "3" }, { "tbMarginRight", "4" }, { "tbMarginBottom", "5" },
                { "tbWidth", "300" }, { "tbHeight", "" }, { "btnConfirm", "确定" } }));
            string ctrl = HomePage.Ctrl(app, id);
            // The recoloured border image is named template_colour.gif; the define file keeps a
            // "~/" path, the page gets a site-relative one.
            Assert.Contains("url(~/~PBT_Res/image/simple_00aa00.gif)", ctrl);
            Assert.Contains("<span class=\"b_title\">Latest</span>", ctrl);
            Assert.Contains("<a class=\"b_link\" href=\"http://example.invalid/more\" target=\"_self\">More</a>", ctrl);
            // An empty height writes no height rule.
            Assert.Contains("margin-top:2px; margin-left:3px; margin-right:4px; margin-bottom:5px; width:300px;", ctrl);
            Assert.True(File.Exists(Path.Combine(app.WebRoot, "~PBT_Res", "image", "simple_00aa00.gif")));
            Assert.Contains("style=\"background:#00aa00\"", web.Get(Dialog("PartConfig/Style", id)));

            string html = web.Get("Default.aspx");
            // The head background points at the recoloured image.
            Assert.Contains("#P" + id + " .b_head{background:url('~PBT_Res/image/simple_00aa00.gif')", html);
            Assert.Contains("<span class=\"b_title\">Latest</span></div><div class=\"b_body\">", html);
        }

        [Fact]
        public void FloatWritesPositionAndBoxStyle()
        {
            string id = HomePage.AddPart(web);
            Assert.Contains("window.returnValue='ok;'", web.Post(Dialog("PartConfig/Float", id), new Dictionary<string, string> {
                { "cnkFloat", "on" }, { "lstFloatMode", "1" }, { "lstDirection", "1" }, { "tbPosX", "15" }, { "tbPosY", "25" },
                { "tbWidth", "200" }, { "tbHeight", "120" }, { "btnConfirm", "确定" } }));
            string ctrl = HomePage.Ctrl(app, id);
            Assert.Contains("<parame name=\"isFloat\" value=\"true\" />", ctrl);
            Assert.Contains("<parame name=\"posX\" value=\"15\" />", ctrl);
            Assert.Contains("<parame name=\"posY\" value=\"25\" />", ctrl);
            Assert.Contains("position:absolute", ctrl);
            // The dialog shows the saved position again.
            Assert.Contains("value=\"15\" name=\"tbPosX\"", web.Get(Dialog("PartConfig/Float", id)));
        }

        [Fact]
        public void StyleAdvShowsTheCssAndHtml()
        {
            string id = HomePage.AddPart(web);
            string html = web.Get(Dialog("PartConfig/StyleAdv", id));
            Assert.Contains(".news li{color:#808080;}", html);
            Assert.Contains("ContentAccess(this, &quot;list&quot;)", html);
            Assert.Contains("// 新闻列表部件：列出所绑定栏目最新的若干条内容", html);
        }

        [Fact]
        public void BindingSelectsCreatesColumnsAndFieldsAndThePartLists()
        {
            string id = HomePage.AddPart(web);
            string dialog = Dialog("PartMgmt/BindContent", id);
            // A column made from the part by ColumnOp, then chosen in the dialog.
            Assert.Equal("ok;", web.Get("Admin/ColumnManage/ColumnOp.aspx?optype=bindaddcolumn&" + HomePage.Query + "&ctrlid=" + id + "&path=_&newname=bindnews&newtitle=BindNews"));
            string html = web.Get(dialog);
            // __EVENTTARGET names the button as the postback source; hfNewName carries the chosen
            // column.
            html = web.PostBack(dialog, html, new Dictionary<string, string> { { "hfNewName", "bindnews" }, { "__EVENTTARGET", "btnSelect" } });
            Assert.Contains("bind=\"bindnews\"", HomePage.Ctrl(app, id));
            Assert.Contains("<field name=\"title\" title=\"标题\" type=\"TextLine\" notNull=\"true\" bind=\"title\" />", HomePage.Ctrl(app, id));
            // A column that does not exist is refused and the binding stays.
            html = web.PostBack(dialog, html, new Dictionary<string, string> { { "hfNewName", "nosuchcol" }, { "__EVENTTARGET", "btnSelect" } });
            Assert.Contains("绑定栏目出错!", html);
            Assert.Contains("bind=\"bindnews\"", HomePage.Ctrl(app, id));

            // A column without the part's field: the dialog creates the missing field and binds it.
            web.Get("Admin/ColumnManage/ColumnOp.aspx?sitename=DefaultSite&optype=addcolumn&path=_&newname=barecol&newtitle=Bare");
            html = web.PostBack(dialog, html, new Dictionary<string, string> { { "hfNewName", "barecol" }, { "__EVENTTARGET", "btnSelect" } });
            Assert.Contains("bind=\"barecol\"", HomePage.Ctrl(app, id));
            // hfPartField gives the field as name;type;title.
            html = web.PostBack(dialog, html, new Dictionary<string, string> { { "hfPartField", "title;TextLine;标题" }, { "GridView1$ctl03$btnCreateField", "新建字段" } });
            Assert.Contains("<field name=\"title\" title=\"标题\" type=\"TextLine\" notNull=\"true\" bind=\"title\" />", HomePage.Ctrl(app, id));
            Assert.Contains("window.returnValue='ok;'", web.PostBack(dialog, html, new Dictionary<string, string> { { "btnConfirm", "确定" } }));

            HomePage.AddRow(app, "barecol", "bound row");
            Assert.Contains("<li>bound row</li>", web.Get("Default.aspx"));

            // Without the dialog's session (expired, or the site not found) the buttons answer with a message.
            var other = new Browser(app.Base);
            string missing = "Admin/PartMgmt/BindContent.aspx?sitename=nosuchsite&pagepath=~%5CDefault.aspx&ctrlid=" + id;
            Assert.Contains("保存出错!", other.Post(missing, new Dictionary<string, string> { { "btnConfirm", "确定" } }));
        }

        [Fact]
        public void TemplateOperateListsBorderAndStyleTemplates()
        {
            // Listings are script arrays after "ok;"; an unknown optype answers "error;-1;".
            Assert.Equal("ok;[{name:'simple', title:'简单边框', imgSrc:'../../~PBT_Res/simple.gif'}]", web.Get("Admin/TemplateOperate.aspx?optype=listbordertemp"));
            Assert.Equal("ok;[{name:'default', title:'默认样式', imgSrc:'../TempRes/PST_defalut_pv.gif'}]", web.Get("Admin/TemplateOperate.aspx?optype=liststyletemp&partname=NewsList"));
            Assert.StartsWith("error;-1;", web.Get("Admin/TemplateOperate.aspx?optype=nothing"));
        }
    }
}
