<%@ Page Language="C#" AutoEventWireup="true" Inherits="RenderAdmin_WebSiteManage_MainPageEditor" %>
<!DOCTYPE html>
<html>
<head><title>页面编辑</title>
<script type="text/javascript">
// Shows the page in edit mode; its parts carry partId/partName attributes for the editor.
function loadPage() {
    var root = document.getElementById('hfSiteRootUrl').value, page = document.getElementById('hfPagePath').value;
    if (root == '' || page == '') return;
    document.getElementById('pageFrame').src = root + page.replace(/^~[\\\/]/, '').replace(/\\/g, '/') + '?mode=edit';
}
</script>
</head>
<body onload="loadPage()">
<form id="form1" runat="server">
<asp:HiddenField ID="hfPagePath" runat="server" />
<asp:HiddenField ID="hfSiteRootUrl" runat="server" />
<asp:HiddenField ID="hfFactoryRootUrl" runat="server" />
<p><asp:Label ID="lbInfo" runat="server" ForeColor="Red" /></p>
</form>
<iframe id="pageFrame" style="width:100%;height:600px;border:1px solid #888"></iframe>
</body>
</html>
