<%@ Page Language="C#" AutoEventWireup="true" Inherits="PartConfig_StyleAdv" %>
<!DOCTYPE html>
<html>
<head><title>样式代码</title></head>
<body>
<form id="form1" runat="server">
<p>CSS：<br /><asp:TextBox ID="txtCssText" runat="server" TextMode="MultiLine" ReadOnly="true" Rows="10" Columns="80" /></p>
<p>HTML：<br /><asp:TextBox ID="txtPartHtml" runat="server" TextMode="MultiLine" ReadOnly="true" Rows="16" Columns="80" /></p>
<p><asp:Label ID="lbResult" runat="server" ForeColor="Red" /></p>
</form>
</body>
</html>
