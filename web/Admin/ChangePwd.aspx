<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_ChangePwd" %>
<!DOCTYPE html>
<html>
<head><title>修改密码</title></head>
<body>
<form id="form1" runat="server">
<p>旧密码：<asp:TextBox ID="tbOldPwd" runat="server" TextMode="Password" /></p>
<p>新密码：<asp:TextBox ID="tbNewPwd" runat="server" TextMode="Password" /></p>
<p>重复新密码：<asp:TextBox ID="tbRptPwd" runat="server" TextMode="Password" /></p>
<p><asp:Button ID="btnConfirm" runat="server" Text="确定" OnClick="btnConfirm_Click" /></p>
<p><asp:Label ID="lbInfo" runat="server" ForeColor="Red" /></p>
</form>
</body>
</html>
