<%@ Page Language="C#" AutoEventWireup="true" Inherits="ColumnManage_ColumnEdit" %>
<% string query = "sitename=" + HttpUtility.UrlEncode(Request.QueryString["sitename"] ?? "") + "&colname=" + HttpUtility.UrlEncode(Request.QueryString["colname"] ?? ""); %>
<!DOCTYPE html>
<html>
<head><title>字段管理</title>
<script type="text/javascript">
var query = '<%= HttpUtility.JavaScriptStringEncode(query) %>';
// Opens a dialog page and reloads this list when it closes.
function openDialog(url) {
    var w = window.open(url, '_blank', 'width=480,height=400');
    var t = setInterval(function () { if (w.closed) { clearInterval(t); location.reload(); } }, 500);
}
function editField(name) { openDialog('FieldEdit.aspx?optype=editfield&' + query + '&fieldname=' + encodeURIComponent(name)); }
function fieldOp(optype, name) {
    var x = new XMLHttpRequest();
    x.open('GET', 'FieldOperate.aspx?optype=' + optype + '&' + query + '&fieldname=' + encodeURIComponent(name), false);
    x.send(null);
    if (x.responseText.indexOf('ok;') != 0) alert(x.responseText);
    location.reload();
}
</script>
</head>
<body>
<form id="form1" runat="server">
<p><asp:Label ID="lbColumnPath" runat="server" /> <asp:Label ID="lbInfo" runat="server" ForeColor="Red" /></p>
<p><input type="button" id="btnAddField" runat="server" disabled="disabled" value="添加字段" onclick="openDialog('FieldEdit.aspx?optype=addfield&' + query)" /></p>
<asp:GridView ID="ColumnFields" runat="server" AllowPaging="true" PageSize="10" OnPageIndexChanging="ColumnFields_PageIndexChanging">
<Columns>
<asp:TemplateField HeaderText="操作">
<ItemTemplate>
<a href="javascript:void(0)" onclick="editField('<%# Eval("name") %>')">编辑</a>
<a href="javascript:void(0)" onclick="fieldOp('hidefield', '<%# Eval("name") %>')">隐藏/显示</a>
<a href="javascript:void(0)" onclick="fieldOp('textindex', '<%# Eval("name") %>')">设为索引</a>
<a href="javascript:void(0)" onclick="fieldOp('delfield', '<%# Eval("name") %>')">删除</a>
</ItemTemplate>
</asp:TemplateField>
</Columns>
</asp:GridView>
</form>
</body>
</html>
