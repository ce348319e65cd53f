<%@ Page Language="C#" AutoEventWireup="true" Inherits="Allavia.WebIntelli.Site.AppendPart" %>
<!DOCTYPE html>
<html>
<body>
<form id="form1" runat="server">
<asp:HiddenField ID="hfPagePath" runat="server" />
<div id="PartCase" runat="server"></div>
</form>
</body>
</html>
