<%@ Page Language="C#" AutoEventWireup="true" Inherits="PartConfig_Float" %>
<!DOCTYPE html>
<html>
<head><title>浮动</title></head>
<body>
<form id="form1" runat="server">
<h3><asp:Label ID="lbPartName" runat="server" /></h3>
<p><asp:CheckBox ID="cnkFloat" runat="server" Text="浮动" /></p>
<p>方式：<asp:DropDownList ID="lstFloatMode" runat="server">
<asp:ListItem Value="1">绝对位置</asp:ListItem>
<asp:ListItem Value="2">相对位置</asp:ListItem>
</asp:DropDownList>
方向：<asp:DropDownList ID="lstDirection" runat="server">
<asp:ListItem Value="1">左上</asp:ListItem>
<asp:ListItem Value="2">右上</asp:ListItem>
<asp:ListItem Value="3">左下</asp:ListItem>
<asp:ListItem Value="4">右下</asp:ListItem>
</asp:DropDownList></p>
<p>X：<asp:TextBox ID="tbPosX" runat="server" Width="60" /> Y：<asp:TextBox ID="tbPosY" runat="server" Width="60" />
宽：<asp:TextBox ID="tbWidth" runat="server" Width="60" /> 高：<asp:TextBox ID="tbHeight" runat="server" Width="60" /></p>
<p><asp:Button ID="btnConfirm" runat="server" Text="确定" OnClick="btnConfirm_Click" /> <asp:Label ID="lbResult" runat="server" ForeColor="Red" /></p>
</form>
</body>
</html>
