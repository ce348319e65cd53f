<%@ Page Language="C#" AutoEventWireup="true" Inherits="ColumnManage_ColumnTree" %>
<!DOCTYPE html>
<html>
<head><title>栏目管理</title>
<script type="text/javascript">
var site = '<%= HttpUtility.JavaScriptStringEncode(Request.QueryString["sitename"] ?? "") %>';
var node = null;
// The menus of the tree's nodes: [label, action on the right-clicked node].
var ColRootMenu = [['添加栏目集', addSet], ['添加栏目', addColumn]];
var ColSetMenu = [['添加栏目集', addSet], ['添加栏目', addColumn], ['重命名', renSet], ['删除', delSet]];
var ColumnMenu = [['字段', openFields], ['内容', openContent], ['重命名', renColumn], ['删除', delColumn]];
// A node's id is its name path, "_" for the root and "_.set.sub" below it, the form ColumnOp takes.
function setPath() { return node.id; }
function colName() { return encodeURIComponent(node.getAttribute('value')); }
function ShowMenu(menu) {
    var e = window.event, box = document.getElementById('menu');
    node = e.target || e.srcElement;
    box.innerHTML = '';
    for (var i = 0; i < menu.length; i++) {
        var a = document.createElement('a');
        a.href = 'javascript:void(0)';
        a.innerHTML = menu[i][0] + '<br />';
        a.onclick = (function (f) { return function () { box.style.display = 'none'; f(); }; })(menu[i][1]);
        box.appendChild(a);
    }
    box.style.left = e.clientX + 'px';
    box.style.top = e.clientY + 'px';
    box.style.display = 'block';
    return false;
}
function ask(text) { var v = prompt(text, ''); return v ? encodeURIComponent(v) : null; }
function op(query) {
    var x = new XMLHttpRequest();
    x.open('GET', 'ColumnOp.aspx?sitename=' + encodeURIComponent(site) + '&' + query, false);
    x.send(null);
    if (x.responseText.indexOf('ok;') != 0) alert(x.responseText);
    location.reload();
}
function addSet() { var n = ask('栏目集名称'), t = n && ask('栏目集标题'); if (t) op('optype=addcolset&path=' + setPath() + '&newname=' + n + '&newtitle=' + t); }
function addColumn() { var n = ask('栏目名称'), t = n && ask('栏目标题'); if (t) op('optype=addcolumn&path=' + setPath() + '&newname=' + n + '&newtitle=' + t); }
function renSet() { var t = ask('新标题'); if (t) op('optype=rencolset&path=' + setPath() + '&newtitle=' + t); }
function delSet() { if (confirm('删除栏目集?')) op('optype=delcolset&path=' + setPath()); }
function renColumn() { var t = ask('新标题'); if (t) op('optype=rencolumn&colname=' + colName() + '&newtitle=' + t); }
function delColumn() { if (confirm('删除栏目?')) op('optype=delcolumn&colname=' + colName()); }
function openFields() { location.href = 'ColumnEdit.aspx?sitename=' + encodeURIComponent(site) + '&colname=' + colName(); }
function openContent() { location.href = 'ContentList.aspx?sitename=' + encodeURIComponent(site) + '&colname=' + colName(); }
function dbClick() { var e = window.event; node = e.target || e.srcElement; openContent(); }
</script>
</head>
<body>
<asp:Literal ID="TreeView" runat="server" />
<div id="menu" style="display:none;position:fixed;background:#fff;border:1px solid #888;padding:4px"></div>
</body>
</html>
