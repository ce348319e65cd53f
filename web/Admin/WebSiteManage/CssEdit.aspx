<%@ Page Language="C#" AutoEventWireup="true" Inherits="WebSiteManage_CssEdit" %>
<!DOCTYPE html>
<html>
<head><title>样式预览</title>
<script type="text/javascript">
// Opens the style sheet from the site, for a preview beside the editor.
function preview() {
    var root = document.getElementById('hfSiteRootUrl').value, path = document.getElementById('hfPagePath').value;
    if (root != '' && path != '') window.open(root + path.replace(/^~[\\\/]/, '').replace(/\\/g, '/'));
}
</script>
</head>
<body>
<form id="form1" runat="server">
<p><asp:Label ID="lbFileName" runat="server" /> <input type="button" value="预览" onclick="preview()" /> <asp:Label ID="lbInfo" runat="server" ForeColor="Red" /></p>
<asp:HiddenField ID="hfPagePath" runat="server" />
<asp:HiddenField ID="hfSiteRootUrl" runat="server" />
</form>
</body>
</html>
