<%@ Page Language="C#" AutoEventWireup="true" Inherits="PartConfig_SelectColumn" %>
<!DOCTYPE html>
<html>
<head><title>选择栏目</title>
<script type="text/javascript">
function choose() { window.returnValue = document.getElementById('lstColumns').value; if (window.opener && window.opener.columnChosen) window.opener.columnChosen(window.returnValue); window.close(); }
</script>
</head>
<body>
<form id="form1" runat="server">
<asp:ListBox ID="lstColumns" runat="server" Rows="12" ondblclick="choose()" />
<p><input type="button" value="确定" onclick="choose()" /> <asp:Label ID="lbResult" runat="server" ForeColor="Red" /></p>
</form>
</body>
</html>
