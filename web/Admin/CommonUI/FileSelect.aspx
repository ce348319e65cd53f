<%@ Page Language="C#" AutoEventWireup="true" Inherits="CommonUI_FileSelect" %>
<!DOCTYPE html>
<html>
<head><title>选择文件</title></head>
<body>
<form id="form1" runat="server">
<iframe src="FileTree.aspx?sitename=<%= HttpUtility.UrlEncode(Request.QueryString["sitename"] ?? "") %>" style="width:100%;height:300px;border:1px solid #888"></iframe>
<p>路径：<asp:TextBox ID="tbSelect" runat="server" Width="300" /></p>
<p><asp:CheckBox ID="chkUpload" runat="server" Text="上传到所选文件夹" /> <asp:FileUpload ID="fuUpload" runat="server" /></p>
<p><asp:Button ID="btnConfirm" runat="server" Text="确定" OnClick="btnConfirm_Click" /> <asp:Label ID="lbResult" runat="server" ForeColor="Red" /></p>
</form>
</body>
</html>
