<%@ Page Language="C#" AutoEventWireup="true" Inherits="CommonUI_FileTree" %>
<!DOCTYPE html>
<html>
<head><title>文件</title>
<script type="text/javascript">
// A click on a node puts its site path into the selecting page's path box.
function choose(el) { var box = parent.document.getElementById('tbSelect'); if (box) box.value = el.id; }
function FileClick(el) { choose(el); }
function FolderClick(el) { choose(el); }
document.onclick = function (e) {
    var el = (e || window.event).target;
    if (el && el.tagName == 'SPAN' && el.id) { if (/\\$/.test(el.id)) FolderClick(el); else FileClick(el); }
};
</script>
</head>
<body>
<form id="form1" runat="server">
<asp:HiddenField ID="hfSiteUrl" runat="server" />
<asp:Literal ID="liTreeView" runat="server" />
</form>
</body>
</html>
