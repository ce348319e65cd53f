using System.Collections;
using System.Data;
using Allavia.Quick;
using CommonCore;
using Xunit;

namespace Tests
{
    /// The program's SqlClient code against the SQL Server stand-in the program starts.
    [Collection("Program")]
    public class SqlServerTests
    {
        private readonly ProgramFixture app;
        public SqlServerTests(ProgramFixture app) { this.app = app; }

        [Fact]
        public void InstallCheckCountsObjectsAndAWrongLoginGivesMinusOne()
        {
            // A count above zero shows that the login worked and that the database has system
            // objects.
            Assert.True(SqlDbDo.ReadToIntValue(app.SqlConn("checkdb"), " select count(*) from sysobjects;") > 0);
            // A failed login yields -1 instead of throwing.
            Assert.Equal(-1, SqlDbDo.ReadToIntValue(app.SqlConn("checkdb", "wrong"), " select count(*) from sysobjects;"));
        }

        /// <summary>
        /// The four isSys fields match the table's system columns. Only title and body are user
        /// fields.
        /// </summary>
        private const string ColumnXml = "<column name='notes' title='Notes'><fields>"
            + "<field name='sys_id' title='编号' type='sys_id' isSys='true'/>"
            + "<field name='sys_hidden' title='隐藏控制' type='sys_hidden' isSys='true'/>"
            + "<field name='sys_opTime' title='更新时间' type='sys_opTime' isSys='true'/>"
            + "<field name='sys_opUser' title='操作者' type='sys_opUser' isSys='true'/>"
            + "<field name='title' title='标题' type='TextLine' isSys='false'/>"
            + "<field name='body' title='正文' type='HyperText' isSys='false'/></fields></column>";

        private static void SetValues(DataTable form, string title, string body)
        {
            // The form has one row per field, with "name" and "value" columns.
            foreach (DataRow dr in form.Rows)
            {
                if ((string)dr["name"] == "title") dr["value"] = title;
                if ((string)dr["name"] == "body") dr["value"] = body;
            }
        }

        [Fact]
        public void ContentEditWritesReadsHidesAndDeletesRows()
        {
            string conn = app.SqlConn("contentdb");
            SqlDbDo.RunCommand(conn, "CREATE TABLE [notes] ([sys_id] int IDENTITY(1,1) NOT NULL PRIMARY KEY, [sys_hidden] int NOT NULL DEFAULT (0), "
                + "[sys_opTime] datetime NULL DEFAULT (getdate()), [sys_opUser] nvarchar(50), [title] nvarchar(255) NULL, [body] nvarchar(max) NULL)");
            var edit = new ContentEdit("notes", conn, "tester", ColumnXml);

            // Record id -1 gives an empty form, which WriteRecord inserts as a new row.
            DataTable form = edit.ReadOneRecord(-1);
            // At 5007 characters the body is longer than the 4000 allowed in a sized nvarchar, so
            // it must go through nvarchar(max) intact.
            string longBody = "<p>" + new string('x', 5000) + "</p>";
            SetValues(form, "first", longBody);
            Assert.True(edit.WriteRecord(form));
            form = edit.ReadOneRecord(-1);
            // The quote in O'Neil must reach the table without breaking the statement.
            SetValues(form, "O'Neil", "<b>two</b>");
            Assert.True(edit.WriteRecord(form));

            // The edit page opens the record with a new object, as each request does.
            edit = new ContentEdit("notes", conn, "tester", ColumnXml);
            form = edit.ReadOneRecord(1);
            Assert.Equal(longBody, form.Select("name='body'")[0]["value"]);
            SetValues(form, "first, edited", longBody);
            Assert.True(edit.WriteRecord(form));

            // Only record 2 is hidden. Record 1 stays shown.
            Assert.True(edit.ShowOrHide(new ArrayList { 2 }, true));
            // With true, hidden rows are listed too, and columns are named by field title, so both
            // rows appear.
            DataTable all = edit.ReadAllRecords(true);
            Assert.Equal(2, all.Rows.Count);
            Assert.Contains("first, edited", all.Select("编号=1")[0]["标题"].ToString());
            Assert.Equal("隐藏", all.Select("编号=2")[0]["显示"].ToString());
            // sys_opUser takes the user name given to the constructor.
            Assert.Equal("tester", SqlDbDo.ReadToStrValue(conn, "select sys_opUser from notes where sys_id=2"));

            Assert.True(edit.Delete(new ArrayList { 1 }));
            Assert.Equal(1, SqlDbDo.ReadToIntValue(conn, "select count(*) from notes"));
        }
    }
}
