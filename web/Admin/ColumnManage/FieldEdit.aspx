<%@ Page Language="C#" AutoEventWireup="true" Inherits="ColumnManage_FieldEdit" %>
<!DOCTYPE html>
<html>
<head runat="server">
<script type="text/javascript">
function copyName() { var n = document.getElementById('newName'); if (n) document.getElementById('hfNewName').value = n.value; }
</script>
</head>
<body>
<form id="form1" runat="server">
<h3><asp:Label ID="lbHeading" runat="server" /></h3>
<asp:HiddenField ID="hfNewName" runat="server" />
<% if (Request.QueryString["optype"] == "addfield") { %><p>名称：<input type="text" id="newName" /></p><% } %>
<p>标题：<input type="text" id="tbTitle" runat="server" /></p>
<p>类型：<select id="lstSelectType" runat="server"></select></p>
<p>显示：<select id="lstSelectVisible" runat="server">
<option value="always">总是显示</option>
<option value="form">内容编辑时显示</option>
<option value="list">内容列表中显示</option>
<option value="none">不显示</option>
</select></p>
<p><asp:CheckBox ID="ckIsHide" runat="server" Text="隐藏" /> <asp:CheckBox ID="ckAllowBlank" runat="server" Text="允许为空" /></p>
<p><input type="submit" id="btnConfirm" runat="server" onclick="copyName()" onserverclick="btnConfirm_ServerClick" /></p>
</form>
</body>
</html>
