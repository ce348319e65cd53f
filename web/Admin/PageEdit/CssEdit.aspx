<%@ Page Language="C#" AutoEventWireup="true" ValidateRequest="false" Inherits="PageEdit_CssEdit" %>
<!DOCTYPE html>
<html>
<head><title>编辑样式</title></head>
<body>
<form id="form1" runat="server">
<p><asp:Label ID="lbFileName" runat="server" /> <asp:Label ID="lbInfo" runat="server" ForeColor="Red" /></p>
<p><asp:TextBox ID="tbFileContent" runat="server" TextMode="MultiLine" Rows="24" Columns="100" /></p>
<p><asp:Button ID="btnSave" runat="server" Text="保存" Enabled="false" OnClick="btnSave_Click" /></p>
</form>
</body>
</html>
