<%@ Page Language="C#" AutoEventWireup="true" Inherits="_Default" %>
<% string site = HttpUtility.UrlEncode(Request.QueryString["sitename"] ?? ""); %>
<!DOCTYPE html>
<html>
<head><title>管理控制台</title>
<script type="text/javascript">
var states = { 0: '无', 1: '空', 2: '运行中', 3: '已暂停', 4: '暂停(有错误)', 5: '已备份', 6: '备份有错误', 10: '载入中', 11: '正在创建', 12: '正在还原', 13: '正在克隆' };
// SiteOp.aspx and TemplateOperate.aspx answer "ok;[{...}]" or "error;code;message"; the message is shown, the list of an ok is given back.
function send(url, body) {
    var x = new XMLHttpRequest();
    x.open(body ? 'POST' : 'GET', url, false);
    x.send(body || null);
    var t = x.responseText;
    if (t.indexOf('ok;') != 0) { show(t.replace(/^error;[^;]*;?/, '') || t); return null; }
    return t.length > 3 ? new Function('return ' + t.substring(3))() : [];
}
function show(text) { document.getElementById('info').textContent = text; }
function siteOp(optype, name, query) {
    var r = send('SiteManage/SiteOp.aspx?optype=' + optype + '&sitename=' + encodeURIComponent(name) + (query || ''));
    if (r) { show(optype + '：完成'); listSites(); }
    return r;
}
function esc(s) { var d = document.createElement('div'); d.textContent = s; return d.innerHTML; }
function listSites() {
    var sites = send('SiteManage/SiteOp.aspx?optype=list'), rows = '';
    for (var i = 0; sites && i < sites.length; i++) {
        var s = sites[i], n = esc(s.name), a = function (label, call) { return ' <a href="javascript:void(0)" onclick="' + call + '">' + label + '</a>'; };
        rows += '<tr><td>' + n + '</td><td>' + esc(s.title) + '</td><td>' + (states[s.state] || s.state) + '</td><td>'
            + ' <a href="Default.aspx?sitename=' + encodeURIComponent(s.name) + '">管理</a>'
            + a('详情', "detail('" + n + "')") + a('重命名', "rename('" + n + "')") + a('暂停', "siteOp('pause','" + n + "')")
            + a('运行', "siteOp('run','" + n + "')") + a('克隆', "cloneSite('" + n + "')") + a('发布', "publish('" + n + "')")
            + (s.name == 'DefaultSite' ? '' : a('备份', "siteOp('backup','" + n + "')") + a('还原', "siteOp('restore','" + n + "')")
                + a('删除', "if(confirm('删除站点 " + n + "?'))siteOp('delete','" + n + "')"))
            + '</td></tr>';
    }
    document.getElementById('sites').innerHTML = rows;
}
function detail(name) {
    var r = send('SiteManage/SiteOp.aspx?optype=detail&sitename=' + encodeURIComponent(name)), lines = '';
    if (!r) return;
    for (var k in r[0]) lines += k + '：' + r[0][k] + '\n';
    document.getElementById('detail').textContent = lines;
}
function rename(name) { var t = prompt('新标题', ''); if (t) siteOp('rensite', name, '&newtitle=' + encodeURIComponent(t)); }
function cloneSite(name) {
    var n = prompt('新站点名称', ''), t = n && prompt('新站点标题', '');
    if (n) siteOp('clone', name, '&newname=' + encodeURIComponent(n) + '&newtitle=' + encodeURIComponent(t || ''));
}
function publish(name) {
    var r = siteOp('publish', name);
    if (r) document.getElementById('detail').innerHTML = '发布包：<a id="publishLink" href="' + esc(r[0].publishFile) + '">' + esc(r[0].publishFile) + '</a>';
}
function createSite() {
    var f = document.getElementById('create'), file = document.getElementById('package').files[0], body = null;
    var url = 'SiteManage/SiteOp.aspx?optype=create&newname=' + encodeURIComponent(f.newname.value) + '&newtitle=' + encodeURIComponent(f.newtitle.value)
        + '&tempname=' + encodeURIComponent(file ? '' : f.tempname.value);
    if (file) { body = new FormData(); body.append('package', file); }
    if (send(url, body)) { show('create：完成'); f.reset(); listSites(); }
}
function listTemplates() {
    var t = send('TemplateOperate.aspx?optype=listsitetemp'), sel = document.getElementById('create').tempname;
    for (var i = 0; t && i < t.length; i++) sel.options.add(new Option(t[i].title + ' (' + t[i].name + ')', t[i].name));
}
window.onload = function () { listTemplates(); listSites(); };
</script>
</head>
<body>
<h1>管理控制台</h1>
<p id="info" style="color:red"></p>
<h2>站点</h2>
<table border="1" cellspacing="0" cellpadding="3"><thead><tr><th>名称</th><th>标题</th><th>状态</th><th>操作</th></tr></thead><tbody id="sites"></tbody></table>
<pre id="detail"></pre>
<form id="create" onsubmit="createSite(); return false;">
<h2>新建站点</h2>
名称 <input name="newname" /> 标题 <input name="newtitle" />
模板 <select name="tempname"><option value="">(空站点)</option></select>
或上传站点包 <input type="file" id="package" />
<input type="submit" value="创建" />
</form>
<h2>当前站点：<%: Request.QueryString["sitename"] %></h2>
<ul>
<li><a href="ColumnManage/ColumnTree.aspx?sitename=<%= site %>">栏目管理</a></li>
<li><a href="FileManage/FileTree.aspx?sitename=<%= site %>">文件管理</a></li>
<li><a href="WebSiteManage/MainPageEditor.aspx?sitename=<%= site %>&amp;path=~%5CDefault.aspx">首页编辑</a></li>
<li><a href="PageMgmt/PageAttributes.aspx?sitename=<%= site %>&amp;pagepath=~%5CDefault.aspx">首页属性</a></li>
<li><a href="javascript:void(0)" onclick="window.open('ChangePwd.aspx', '_blank', 'width=420,height=260')">修改密码</a></li>
<li><a href="Install/Install.aspx">安装</a></li>
</ul>
</body>
</html>
