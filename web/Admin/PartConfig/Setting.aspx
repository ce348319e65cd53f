<%@ Page Language="C#" AutoEventWireup="true" ValidateRequest="false" Inherits="PartConfig_Setting" %>
<!DOCTYPE html>
<html>
<head><title>部件设置</title></head>
<body>
<form id="form1" runat="server">
<h3><asp:Label ID="lbPartName" runat="server" /></h3>
<asp:Panel ID="ContentArea" runat="server" />
<p><asp:Button ID="btnConfirm" runat="server" Text="确定" OnClick="btnConfirm_Click" /> <asp:Label ID="lbResult" runat="server" ForeColor="Red" /></p>
<asp:Literal ID="ltrScript" runat="server" />
</form>
</body>
</html>
