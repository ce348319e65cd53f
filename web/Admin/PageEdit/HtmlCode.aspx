<%@ Page Language="C#" AutoEventWireup="true" ValidateRequest="false" Inherits="PageEdit_HtmlCode" %>
<!DOCTYPE html>
<html>
<head><title>编辑 HTML</title></head>
<body>
<form id="form1" runat="server">
<p><asp:Label ID="lbInfo" runat="server" ForeColor="Red" /></p>
<p><asp:TextBox ID="tbFileContent" runat="server" TextMode="MultiLine" Rows="24" Columns="100" /></p>
<asp:HiddenField ID="hfHtmlText" runat="server" />
<p><asp:Button ID="btnSave" runat="server" Text="保存" Enabled="false" OnClick="btnSave_Click"
 OnClientClick="document.getElementById('hfHtmlText').value = encodeURIComponent(document.getElementById('tbFileContent').value);" /></p>
</form>
</body>
</html>
