<%@ Page Language="C#" AutoEventWireup="true" Inherits="PageMgmt_PageAttributes" %>
<!DOCTYPE html>
<html>
<head><title>页面属性</title></head>
<body>
<form id="form1" runat="server">
<p>标题：<asp:TextBox ID="tbTitleText" runat="server" /></p>
<p>关键字：<asp:TextBox ID="tbKeywords" runat="server" /></p>
<p>描述：<asp:TextBox ID="tbDescript" runat="server" /></p>
<p>背景色（如 ffffff）：<asp:TextBox ID="tbBdBgColor" runat="server" /></p>
<p>背景图：<asp:TextBox ID="tbBgImg" runat="server" />
<asp:DropDownList ID="lstBgImgRep" runat="server">
<asp:ListItem Value="0">不重复</asp:ListItem>
<asp:ListItem Value="1">横向重复</asp:ListItem>
<asp:ListItem Value="2">纵向重复</asp:ListItem>
<asp:ListItem Value="3">重复</asp:ListItem>
</asp:DropDownList>
<asp:CheckBox ID="chkBgAttach" runat="server" Text="固定" /></p>
<p>主题色：<asp:TextBox ID="tbThemeColor" runat="server" /></p>
<p><asp:Button ID="btnConfirm" runat="server" Text="确定" OnClick="btnConfirm_Click" /> <asp:Label ID="lbInfo" runat="server" ForeColor="Red" /></p>
</form>
</body>
</html>
