<%@ Control Language="C#" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="Allavia.WebIntelli.Site" %>
<script runat="server">
    // 新闻列表部件：列出所绑定栏目最新的若干条内容（条数为设置 count），并可添加一条。
    private ContentAccess content;
    private int count;

    protected void Page_Load(object sender, EventArgs e)
    {
        PartAccess part = new PartAccess(this);
        count = part.GetSettingInt("count", 5);
        content = new ContentAccess(this, "list");
        if (!IsPostBack)
            BindList();
    }

    protected void btnAdd_Click(object sender, EventArgs e)
    {
        // Write 的值以逗号分隔，标题中的逗号改为全角
        if (tbTitle.Text.Trim() != "" && content.Write("[*]", "title", tbTitle.Text.Trim().Replace(",", "，")))
            tbTitle.Text = "";
        BindList();
    }

    private void BindList()
    {
        DataTable rows = content.Read("[@top " + count + "]", "name");
        rptList.DataSource = rows;
        rptList.DataBind();
        lbCount.Text = rows == null ? "0" : rows.Rows.Count.ToString();
    }
</script>
<ul class="news">
<asp:Repeater ID="rptList" runat="server"><ItemTemplate><li><%# HttpUtility.HtmlEncode(Eval("title").ToString()) %></li></ItemTemplate></asp:Repeater>
</ul>
<p>共 <asp:Label ID="lbCount" runat="server" /> 条 <asp:TextBox ID="tbTitle" runat="server" /> <asp:Button ID="btnAdd" runat="server" Text="添加" OnClick="btnAdd_Click" /></p>
