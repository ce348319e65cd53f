<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_Install_Install" %>
<!DOCTYPE html>
<html>
<head><title>安装</title></head>
<body>
<form id="form1" runat="server">
<p>数据库服务器：<asp:TextBox ID="tbServerName" runat="server" Text="127.0.0.1,1433" /></p>
<p>用户名：<asp:TextBox ID="tbUserName" runat="server" /></p>
<p>密码：<asp:TextBox ID="tbPwd" runat="server" /></p>
<p>数据库名：<asp:TextBox ID="tbDbName" runat="server" Text="DefaultSite" /></p>
<p>站点路径：<asp:TextBox ID="tbSitePath" runat="server" /></p>
<p><asp:Button ID="btnTestConn" runat="server" Text="测试连接" OnClick="btnTestConn_Click" />
<asp:Button ID="btnConfirm" runat="server" Text="确定" OnClick="btnConfirm_Click" /></p>
<p><asp:Label ID="lbInfo" runat="server" ForeColor="Red" /></p>
</form>
</body>
</html>
