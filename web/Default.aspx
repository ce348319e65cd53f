<%@ Page Language="C#" AutoEventWireup="true" Inherits="Allavia.WebIntelli.Site.PageRender" %>
<!DOCTYPE html>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
<div id="partcase_1" runat="server"></div>
</form>
</body>
</html>
