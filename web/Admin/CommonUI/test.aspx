<%@ Page Language="C#" AutoEventWireup="true" Inherits="CommonUI_test" %>
<!DOCTYPE html>
<html>
<head><title>刷新部件样式</title></head>
<body>
<form id="form1" runat="server">
<p>站点：<asp:TextBox ID="tbSiteName" runat="server" /> 页面：<asp:TextBox ID="tbPagePath" runat="server" /></p>
<p><asp:Button ID="btnFresh" runat="server" Text="刷新样式" OnClick="btnFresh_Click" /> <asp:Button ID="Button1" runat="server" Text="测试" OnClick="Button1_Click" /></p>
<p><asp:Label ID="lbResult" runat="server" ForeColor="Red" /></p>
</form>
</body>
</html>
