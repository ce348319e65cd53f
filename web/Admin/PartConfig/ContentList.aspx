<%@ Page Language="C#" AutoEventWireup="true" Inherits="PartConfig_ContentList" %>
<!DOCTYPE html>
<html>
<head><title>内容列表</title>
<script type="text/javascript">
// Opens the part's content dialog for a row (or a new row) and refreshes the list when it closes.
function openEdit(query) {
    var w = window.open('ContentEdit.aspx?' + query, '_blank', 'width=560,height=480');
    var t = setInterval(function () { if (w.closed) { clearInterval(t); document.getElementById('btnRowEdit').click(); } }, 500);
}
</script>
</head>
<body>
<form id="form1" runat="server">
<p><asp:Label ID="lbColumnPath" runat="server" /> <asp:Label ID="lbInfo" runat="server" ForeColor="Red" /></p>
<p><asp:Button ID="btnAdd" runat="server" Text="添加" Enabled="false" OnClick="btnAdd_Click"
 OnClientClick="openEdit('optype=addcontent&amp;' + location.search.substring(1)); return false;" />
<asp:Button ID="btnDelete" runat="server" Text="删除" OnClick="btnDelete_Click" />
<asp:Button ID="btnRowEdit" runat="server" Text="刷新" OnClick="btnRowEdit_Click" /></p>
<asp:GridView ID="gvContentList" runat="server" AllowPaging="true" PageSize="20" OnRowCreated="gvContentList_RowCreated" OnPageIndexChanging="gvContentList_PageIndexChanging">
<Columns>
<asp:TemplateField>
<HeaderTemplate><asp:CheckBox ID="allCheck" runat="server" AutoPostBack="true" OnCheckedChanged="allCheck_CheckedChanged" /></HeaderTemplate>
<ItemTemplate><asp:CheckBox ID="ItemCheck" runat="server" /><input type="hidden" id="hfRecId" runat="server" value='<%# Eval("编号") %>' /></ItemTemplate>
</asp:TemplateField>
<asp:TemplateField>
<ItemTemplate><a href="javascript:void(0)" onclick='openEdit("optype=editcontent&amp;recid=<%# Eval("编号") %>&amp;" + location.search.substring(1))'>编辑</a></ItemTemplate>
</asp:TemplateField>
</Columns>
</asp:GridView>
</form>
</body>
</html>
