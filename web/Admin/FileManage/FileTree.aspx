<%@ Page Language="C#" AutoEventWireup="true" Inherits="FileManage_FileTree" %>
<!DOCTYPE html>
<html>
<head><title>文件管理</title>
<script type="text/javascript">
var site = '<%= HttpUtility.JavaScriptStringEncode(Request.QueryString["sitename"] ?? "") %>';
var node = null, clip = null;
// The menus of the tree's nodes: [label, action on the right-clicked node, whose id is its site path].
var RootMenu = [['新建文件夹', addFolder], ['上传', upload], ['粘贴', paste]];
var FolderMenu = [['新建文件夹', addFolder], ['上传', upload], ['复制', copy], ['剪切', cut], ['粘贴', paste], ['重命名', renFolder], ['删除', delFolder]];
var CommonMenu = [['复制', copy], ['剪切', cut], ['重命名', renFile], ['删除', delFile]];
var HtmlMenu = [['编辑', function () { openEditor('HtmlEdit'); }], ['转换为页面', function () { op('convert', 'path=' + p()); }]].concat(CommonMenu);
var PageMenu = [['编辑', function () { openEditor('PageEdit'); }], ['属性', attributes], ['复制页面', function () { op('clonepage', 'path=' + p()); }], ['刷新样式', function () { op('freshpage', 'path=' + p()); }]].concat(CommonMenu);
var CssMenu = [['编辑', function () { openEditor('CssEdit'); }]].concat(CommonMenu);
function p() { return encodeURIComponent(encodeURIComponent(node.id)); }
function isFolder(id) { return /\\$/.test(id); }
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
// File/Operate.aspx decodes its paths once more, so they are sent encoded twice.
function call(optype, query) {
    var x = new XMLHttpRequest();
    x.open('GET', '../File/Operate.aspx?sitename=' + encodeURIComponent(site) + '&optype=' + optype + '&' + query, false);
    x.send(null);
    if (x.responseText.indexOf('ok;') != 0) alert(x.responseText);
    return x.responseText.indexOf('ok;') == 0;
}
function op(optype, query) { call(optype, query); location.reload(); }
function ask(text, value) { var v = prompt(text, value || ''); return v ? encodeURIComponent(v) : null; }
// addfolder makes a folder of the default name in the chosen folder, which then takes the typed name.
function addFolder() {
    var name = ask('文件夹名称');
    if (name && call('addfolder', 'path=' + p())) op('renfolder', 'path=' + encodeURIComponent(encodeURIComponent(node.id + '新建文件夹\\')) + '&newname=' + name);
}
function renFolder() { var n = ask('新名称', node.getAttribute('value')); if (n) op('renfolder', 'path=' + p() + '&newname=' + n); }
function renFile() { var n = ask('新名称', node.getAttribute('value')); if (n) op('renfile', 'path=' + p() + '&newname=' + n); }
function delFolder() { if (confirm('删除文件夹?')) op('delfolder', 'path=' + p()); }
function delFile() { if (confirm('删除文件?')) op('delfile', 'path=' + p()); }
function copy() { clip = { id: node.id, move: false }; }
function cut() { clip = { id: node.id, move: true }; }
function paste() {
    if (!clip) return;
    var kind = isFolder(clip.id) ? 'folder' : 'file';
    op((clip.move ? 'move' : 'copy') + kind, 'srcpath=' + encodeURIComponent(encodeURIComponent(clip.id)) + '&dstpath=' + p());
}
function upload() {
    var w = window.open('Upload.aspx?sitename=' + encodeURIComponent(site) + '&dstpath=' + encodeURIComponent(node.id), '_blank', 'width=420,height=240');
    var t = setInterval(function () { if (w.closed) { clearInterval(t); location.reload(); } }, 500);
}
function attributes() { window.open('../PageMgmt/PageAttributes.aspx?sitename=' + encodeURIComponent(site) + '&pagepath=' + encodeURIComponent(node.id)); }
function File_OnDblClick(kind) { var e = window.event; node = e.target || e.srcElement; openEditor(kind); }
function openEditor(kind) {
    var q = 'sitename=' + encodeURIComponent(site) + '&path=' + encodeURIComponent(node.id);
    if (kind == 'HtmlEdit') window.open('../PageEdit/HtmlCode.aspx?' + q);
    else if (kind == 'CssEdit') window.open('../PageEdit/CssEdit.aspx?' + q);
    else window.open('../WebSiteManage/MainPageEditor.aspx?' + q);
}
</script>
</head>
<body>
<form id="form1" runat="server">
<asp:HiddenField ID="hfSiteUrl" runat="server" />
<asp:Literal ID="liTreeView" runat="server" />
</form>
<div id="menu" style="display:none;position:fixed;background:#fff;border:1px solid #888;padding:4px"></div>
</body>
</html>
