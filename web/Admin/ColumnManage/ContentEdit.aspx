<%@ Page Language="C#" AutoEventWireup="true" ValidateRequest="false" Inherits="ColumnManage_ContentEdit" %>
<!DOCTYPE html>
<html>
<head runat="server"></head>
<body>
<form id="form1" runat="server">
<h3><asp:Label ID="lbHeading" runat="server" /></h3>
<p><asp:Label ID="lbColumnPath" runat="server" /> <a id="lkColumnEdit" runat="server">字段</a> <asp:Label ID="lbInfo" runat="server" ForeColor="Red" /></p>
<asp:Panel ID="pnForm" runat="server" />
<p><asp:Button ID="btnSave" runat="server" Text="保存" OnClick="btnSave_Click" />
<input type="button" id="btnCancel" runat="server" value="取消" onclick="history.back()" /></p>
</form>
</body>
</html>
