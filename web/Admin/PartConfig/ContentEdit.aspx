<%@ Page Language="C#" AutoEventWireup="true" ValidateRequest="false" Inherits="PartConfig_ContentEdit" %>
<!DOCTYPE html>
<html>
<head runat="server"></head>
<body>
<form id="form1" runat="server">
<h3><asp:Label ID="lbHeading" runat="server" /></h3>
<p><asp:Label ID="lbColumnPath" runat="server" /> <asp:Label ID="lbInfo" runat="server" ForeColor="Red" /></p>
<asp:Panel ID="pnForm" runat="server" />
<p><asp:Button ID="btnSave" runat="server" Text="保存" OnClick="btnSave_Click" /></p>
</form>
</body>
</html>
