using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Allavia.Quick;
using Xunit;

namespace Tests
{
    /// Columns, fields and content of DefaultSite (Admin/ColumnManage and the part's content dialogs).
    [Collection("Program")]
    public class ColumnTests
    {
        /// <summary>
        /// The fixture and its site are shared by every test in the "Program" collection, which
        /// xUnit runs one at a time. Each test therefore works on its own set and column names, so
        /// none sees another's data.
        /// </summary>
        private readonly ProgramFixture app;
        private readonly Browser web;
        private const string Site = "sitename=DefaultSite";
        public ColumnTests(ProgramFixture app) { this.app = app; web = new Browser(app.Base); }

        /// <summary>
        /// ColumnOp replies "ok;" on success and a text starting with "error;" on failure, as the
        /// tests below assert.
        /// </summary>
        private string Op(string query) { return web.Get("Admin/ColumnManage/ColumnOp.aspx?" + Site + "&" + query); }
        private string Csdf() { return File.ReadAllText(Path.Combine(app.WebRoot, "App_Data", "ContentSource.define")); }
        /// -1 when the table or the column does not exist.
        private int Count(string table, string column = "*") { return SqlDbDo.ReadToIntValue(app.SqlConn("DefaultSite"), "select count(" + column + ") from " + table); }

        /// A new column set holding one column.
        private void NewColumn(string set, string column)
        {
            // "_" is the root of the column tree and a set's path is "_.name", which the next line
            // uses. Titles get a "T" suffix so checks can tell a title from a name, e.g. set
            // "treeset" is titled "treesetT".
            Assert.Equal("ok;", Op("optype=addcolset&path=_&newname=" + set + "&newtitle=" + set + "T"));
            Assert.Equal("ok;", Op("optype=addcolumn&path=_." + set + "&newname=" + column + "&newtitle=" + column + "T"));
        }

        private string AddField(string column, string name, string title, string type)
        {
            // btnConfirm carries the button text the page expects. The reply page is returned so
            // callers can look for the closing script or an error message.
            return web.Post("Admin/ColumnManage/FieldEdit.aspx?optype=addfield&" + Site + "&colname=" + column, new Dictionary<string, string> {
                { "hfNewName", name }, { "tbTitle", title }, { "lstSelectType", type }, { "lstSelectVisible", "always" }, { "btnConfirm", "添加" } });
        }

        [Fact]
        public void ColumnTreeShowsSetsAndColumns()
        {
            NewColumn("treeset", "treecol");
            string html = web.Get("Admin/ColumnManage/ColumnTree.aspx?" + Site);
            // A span id is the dotted path, and a column's title joins the set and column titles:
            // "treesetT.treecolT".
            Assert.Contains("<span id='_.treeset' value = 'treeset' title='treesetT'", html);
            Assert.Contains("<span id='_.treeset.treecol' value = 'treecol' title='treesetT.treecolT'", html);
            // A title with a quote stays text in the markup.
            Assert.Equal("ok;", Op("optype=rencolset&path=_.treeset&newtitle=It's"));
            Assert.Contains("<span id='_.treeset' value = 'treeset' title='It&#39;s'", web.Get("Admin/ColumnManage/ColumnTree.aspx?" + Site));
        }

        [Fact]
        public void ColumnOperationsKeepDefineAndTablesTogether()
        {
            NewColumn("opset", "opcol");
            // count over an expression counts only rows where it is not null, so an empty table
            // gives 0. A missing sys_id or sys_hidden would give -1 instead.
            Assert.Equal(0, Count("opcol", "sys_id + sys_hidden"));
            Assert.Equal("ok;", Op("optype=rencolumn&colname=opcol&newtitle=Renamed"));
            Assert.Equal("ok;", Op("optype=rencolset&path=_.opset&newtitle=SetRenamed"));
            Assert.Contains("<columnSet name=\"opset\" title=\"SetRenamed\">", Csdf());
            Assert.Contains("<column name=\"opcol\" title=\"Renamed\"", Csdf());

            // A set that still holds a column is refused. Deleting the column also drops its table
            // (-1), after which the set can go.
            Assert.StartsWith("error;", Op("optype=delcolset&path=_.opset"));
            Assert.Equal("ok;", Op("optype=delcolumn&colname=opcol"));
            Assert.Equal(-1, Count("opcol"));
            Assert.Equal("ok;", Op("optype=delcolset&path=_.opset"));
            Assert.DoesNotContain("opset", Csdf());
        }

        [Fact]
        public void FieldListShowsFieldsAndPages()
        {
            NewColumn("pageset", "pagecol");
            // Seven fields plus the system fields overflow the first page, so f7 is only on page
            // 2, and sys_id is no longer on page 2.
            for (int i = 1; i <= 7; i++) AddField("pagecol", "f" + i, "F" + i, "TextLine");
            string url = "Admin/ColumnManage/ColumnEdit.aspx?" + Site + "&colname=pagecol";
            string first = web.Get(url);
            Assert.Contains("[pagesetT.pagecolT]", first);
            Assert.Contains("<td>sys_id</td>", first);
            Assert.DoesNotContain("<td>f7</td>", first);
            // "Page$2" is the GridView paging argument, posted back from the first page so its
            // view state matches.
            string second = web.PostBack(url, first, new Dictionary<string, string> { { "__EVENTTARGET", "ColumnFields" }, { "__EVENTARGUMENT", "Page$2" } });
            Assert.Contains("<td>f7</td>", second);
            Assert.DoesNotContain("<td>sys_id</td>", second);
            Assert.DoesNotContain("disabled", Regex.Match(second, "<input [^>]*id=\"btnAddField\"[^>]*>").Value);
        }

        [Fact]
        public void FieldEditAddsEditsAndRefusesNumericNames()
        {
            NewColumn("fieldset", "fieldcol");
            Assert.Contains("window.returnValue={reload:true};", AddField("fieldcol", "headline", "Headline", "TextLine"));
            Assert.Contains("window.returnValue={reload:true};", AddField("fieldcol", "body", "Body", "HyperText"));
            // 0 shows the new column exists on the still empty table; -1 would mean it was never
            // added.
            Assert.Equal(0, Count("fieldcol", "headline"));
            Assert.Equal(0, Count("fieldcol", "body"));

            string edit = "Admin/ColumnManage/FieldEdit.aspx?optype=editfield&" + Site + "&colname=fieldcol&fieldname=headline";
            Assert.Contains("value=\"Headline\"", web.Get(edit));
            // lstSelectType is not posted here; the type must still read TextLine afterwards.
            web.Post(edit, new Dictionary<string, string> { { "tbTitle", "Title2" }, { "lstSelectVisible", "list" }, { "ckAllowBlank", "on" }, { "btnConfirm", "修改" } });
            string reopened = web.Get(edit);
            Assert.Contains("value=\"Title2\"", reopened);
            Assert.Contains("<option selected=\"selected\" value=\"list\">", reopened);
            Assert.Matches("id=\"ckAllowBlank\"[^>]*checked=\"checked\"", reopened);
            Assert.Contains("<option selected=\"selected\" value=\"TextLine\">", reopened);

            // A name or a title starting with a digit is refused with this message, and nothing
            // reaches the define file.
            Assert.Contains("不能以数字开头", AddField("fieldcol", "123", "Number", "TextLine"));
            Assert.Contains("不能以数字开头", AddField("fieldcol", "good", "42", "TextLine"));
            Assert.DoesNotContain("name=\"123\"", Csdf());
        }

        [Fact]
        public void FieldOperateHidesIndexesAndDeletes()
        {
            NewColumn("fopset", "fopcol");
            AddField("fopcol", "tag", "Tag", "TextLine");
            string op = "Admin/ColumnManage/FieldOperate.aspx?" + Site + "&colname=fopcol&fieldname=tag&optype=";
            // hidefield toggles: the first call gives hidden="true", the second gives "false". The
            // patterns accept either attribute order.
            Assert.Equal("ok;", web.Get(op + "hidefield"));
            Assert.Matches("<field [^>]*name=\"tag\"[^>]*hidden=\"true\"|<field [^>]*hidden=\"true\"[^>]*name=\"tag\"", Csdf());
            Assert.Equal("ok;", web.Get(op + "hidefield"));
            Assert.Matches("<field [^>]*name=\"tag\"[^>]*hidden=\"false\"|<field [^>]*hidden=\"false\"[^>]*name=\"tag\"", Csdf());
            // textindex puts the field into the column's NameIndex and leaves NumberIndex empty.
            Assert.Equal("ok;", web.Get(op + "textindex"));
            Assert.Contains("name=\"fopcol\" title=\"fopcolT\" NumberIndex=\"\" NameIndex=\"tag\"", Csdf());
            Assert.Equal("ok;", web.Get(op + "delfield"));
            Assert.Equal(-1, Count("fopcol", "tag"));
            Assert.StartsWith("error;", web.Get(op.Replace("fopcol", "nosuch") + "delfield"));
        }

        private Dictionary<string, string> Row(string headline, string body)
        {
            return new Dictionary<string, string> { { "ctrl_headline", headline }, { "ctrl_body", body }, { "btnSave", "保存" } };
        }

        /// The content list's check box of the row whose record id is given.
        private static string CheckBoxOf(string html, int id)
        {
            // Each row's check box is followed directly by its hidden hfRecId, so a row is found
            // by record id rather than position. The box's control prefix plus "$ItemCheck" is the
            // form key to post.
            Match m = Regex.Match(html, "name=\"(gvContentList\\$ctl\\d+)\\$ItemCheck\" /><input name=\"gvContentList\\$ctl\\d+\\$hfRecId\" [^>]*value=\"" + id + "\"");
            Assert.True(m.Success, "row " + id);
            return m.Groups[1].Value + "$ItemCheck";
        }

        [Fact]
        public void ContentIsAddedEditedHiddenAndDeleted()
        {
            NewColumn("contset", "contcol");
            AddField("contcol", "headline", "Headline", "TextLine");
            AddField("contcol", "body", "Body", "HyperText");
            string edit = "Admin/ColumnManage/ContentEdit.aspx?" + Site + "&colname=contcol&optype=";
            web.Post(edit + "addcontent", Row("first", "<p>rich <b>text</b></p>"));
            Assert.EndsWith("ContentList.aspx?colname=contcol&sitename=DefaultSite", web.Url);
            web.Post(edit + "addcontent", Row("second", "plain"));
            // The stored HTML comes back encoded inside the textarea.
            Assert.Contains("&lt;p&gt;rich &lt;b&gt;text&lt;/b&gt;&lt;/p&gt;</textarea>", web.Get(edit + "editcontent&recid=1"));
            web.Post(edit + "editcontent&recid=1", Row("first edited", "<p>rich</p>"));
            Assert.Equal("first edited", SqlDbDo.ReadToStrValue(app.SqlConn("DefaultSite"), "select headline from contcol where sys_id=1"));
            // Two edit pages open at once: each saves its own record.
            string page1 = web.Get(edit + "editcontent&recid=1");
            web.Get(edit + "editcontent&recid=2");
            web.PostBack(edit + "editcontent&recid=1", page1, Row("first edited", "<p>rich</p>"));
            Assert.Equal("second", SqlDbDo.ReadToStrValue(app.SqlConn("DefaultSite"), "select headline from contcol where sys_id=2"));

            string list = "Admin/ColumnManage/ContentList.aspx?" + Site + "&colname=contcol";
            string html = web.Get(list);
            Assert.Contains("<td>first edited</td>", html);
            html = web.PostBack(list, html, new Dictionary<string, string> { { CheckBoxOf(html, 2), "on" }, { "btnHide", "隐藏" } });
            // A hidden row has sys_hidden -1 and a shown one 0; the list shows the hidden state as
            // text.
            Assert.Equal(-1, SqlDbDo.ReadToIntValue(app.SqlConn("DefaultSite"), "select sys_hidden from contcol where sys_id=2"));
            Assert.Contains("<td>隐藏</td>", html);
            html = web.PostBack(list, html, new Dictionary<string, string> { { CheckBoxOf(html, 2), "on" }, { "btnExpose", "显示" } });
            Assert.Equal(0, SqlDbDo.ReadToIntValue(app.SqlConn("DefaultSite"), "select sys_hidden from contcol where sys_id=2"));
            // Each post back uses the previous reply, so the row keys and view state belong to the
            // current list.
            html = web.PostBack(list, html, new Dictionary<string, string> { { CheckBoxOf(html, 1), "on" }, { "btnDelete", "删除" } });
            Assert.Equal(1, Count("contcol"));
            Assert.DoesNotContain("first edited", html);
            Assert.Contains("<td>second</td>", html);
        }

        [Fact]
        public void RealNumberIsStoredAsTyped()
        {
            NewColumn("realset", "realcol");
            AddField("realcol", "price", "Price", "RealNumber");
            string edit = "Admin/ColumnManage/ContentEdit.aspx?" + Site + "&colname=realcol&optype=";
            web.Post(edit + "addcontent", new Dictionary<string, string> { { "ctrl_price", "2.5" }, { "btnSave", "保存" } });
            // The value must read back exactly as typed: "2.5", then "3.75".
            Assert.Equal("2.5", SqlDbDo.ReadToStrValue(app.SqlConn("DefaultSite"), "select price from realcol where sys_id=1"));
            web.Post(edit + "editcontent&recid=1", new Dictionary<string, string> { { "ctrl_price", "3.75" }, { "btnSave", "保存" } });
            Assert.Equal("3.75", SqlDbDo.ReadToStrValue(app.SqlConn("DefaultSite"), "select price from realcol where sys_id=1"));
        }

        [Fact]
        public void PartDialogEditsContentAndListsColumns()
        {
            NewColumn("partset", "partcol");
            AddField("partcol", "headline", "Headline", "TextLine");
            string edit = "Admin/PartConfig/ContentEdit.aspx?" + Site + "&colname=partcol&optype=";
            // The part dialog closes by setting window.parent.returnValue to 'ok;'.
            Assert.Contains("window.parent.returnValue='ok;'", web.Post(edit + "addcontent", new Dictionary<string, string> { { "ctrl_headline", "one" }, { "btnSave", "保存" } }));
            web.Post(edit + "addcontent", new Dictionary<string, string> { { "ctrl_headline", "two" }, { "btnSave", "保存" } });
            web.Post(edit + "editcontent&recid=2", new Dictionary<string, string> { { "ctrl_headline", "two edited" }, { "btnSave", "保存" } });

            string list = "Admin/PartConfig/ContentList.aspx?" + Site + "&colname=partcol";
            string html = web.Get(list);
            Assert.Contains("<td>two edited</td>", html);
            html = web.PostBack(list, html, new Dictionary<string, string> { { CheckBoxOf(html, 1), "on" }, { "btnDelete", "删除" } });
            Assert.DoesNotContain("<td>one</td>", html);
            Assert.Equal(1, Count("partcol"));

            // Each column is listed by name, with "set title.column title" as its text.
            Assert.Contains("<option value=\"partcol\">partsetT.partcolT</option>", web.Get("Admin/PartConfig/SelectColumn.aspx?" + Site));
        }
    }
}
