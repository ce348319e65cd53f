<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_Login" %>
<!DOCTYPE html>
<html>
<head><title>登录</title></head>
<body>
<form id="form1" runat="server">
<p>用户名：<asp:TextBox ID="tbLogName" runat="server" /></p>
<p>密码：<asp:TextBox ID="tbPwd" runat="server" TextMode="Password" /></p>
<p><asp:Button ID="btnLogin" runat="server" Text="登录" OnClick="btnLogin_Click" /></p>
<p><asp:Label ID="lbResult" runat="server" Text="用户名或密码错误!" ForeColor="Red" /></p>
</form>
</body>
</html>
