<%@ Page Language="C#" AutoEventWireup="true" Inherits="FileManage_Upload" %>
<!DOCTYPE html>
<html>
<head><title>上传文件</title></head>
<body>
<form id="form1" runat="server">
<p><asp:FileUpload ID="FileUpload1" runat="server" /></p>
<p><asp:CheckBox ID="UploadCheck" runat="server" Text="解压 .rar 文件" /></p>
<p><asp:Button ID="btnOK" runat="server" Text="上传" OnClick="btnOK_Click" /> <asp:Label ID="lbResult" runat="server" ForeColor="Red" /></p>
</form>
</body>
</html>
