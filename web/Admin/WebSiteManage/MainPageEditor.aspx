<%@ Page Language="C#" AutoEventWireup="true" Inherits="RenderAdmin_WebSiteManage_MainPageEditor" %>
<!DOCTYPE html>
<html>
<head><title>页面编辑</title>
<script type="text/javascript">
function field(id) { return document.getElementById(id); }
function frameDoc() { return field('pageFrame').contentWindow.document; }
function site() { var m = /[?&]sitename=([^&]*)/.exec(location.search); return m ? decodeURIComponent(m[1]) : ''; }
function pageQuery() { return 'sitename=' + encodeURIComponent(site()) + '&pagepath=' + encodeURIComponent(field('hfPagePath').value); }
// Shows the page in edit mode; its parts carry partId/partName attributes for the editor.
function loadPage() {
    var root = field('hfSiteRootUrl').value, page = field('hfPagePath').value;
    if (root == '' || page == '') return;
    field('pageFrame').src = root + page.replace(/^~[\\\/]/, '').replace(/\\/g, '/') + '?mode=edit&t=' + new Date().getTime();
}
// The answer of a factory page for this page of this site.
function factoryGet(page, query) {
    var x = new XMLHttpRequest();
    x.open('GET', field('hfFactoryRootUrl').value + page + '?' + pageQuery() + '&' + query, false);
    x.send(null);
    return x.responseText;
}
// PageEditOp.aspx answers "ok;..." or "error;...": an error is shown, a change shows the page again.
function pageOp(optype, query) {
    var answer = factoryGet('PageEditOp.aspx', 'optype=' + optype + '&' + query);
    if (answer.indexOf('ok;') != 0) alert(answer);
    loadPage();
}
// A part dialog in its own window; the page is shown again when it closes.
function openDialog(page, query) {
    var w = window.open(field('hfFactoryRootUrl').value + page + '?' + pageQuery() + '&' + query, '_blank', 'width=640,height=520,scrollbars=yes');
    var t = setInterval(function () { if (w.closed) { clearInterval(t); loadPage(); } }, 500);
}
// The content dialog lists the column the part is bound to, as the bind dialog shows it.
function openContent(query) {
    var m = /id="hfOldName"[^>]*value="([^"]+)"/.exec(factoryGet('PartMgmt/BindContent.aspx', query));
    if (m) openDialog('PartConfig/ContentList.aspx', 'colname=' + encodeURIComponent(m[1]));
    else alert('部件未绑定栏目');
}
function link(doc, bar, label, action) {
    var a = doc.createElement('a');
    a.href = 'javascript:void(0)';
    a.innerHTML = label;
    a.onclick = action;
    a.style.marginRight = '6px';
    bar.appendChild(a);
}
// The frame's page calls this when its panels are loaded: each part gets a bar, each panel an add control.
function _PageFrame_DomLoaded() {
    var doc = frameDoc();
    if (doc.readyState == 'loading') { doc.addEventListener('DOMContentLoaded', _PageFrame_DomLoaded); return; }
    var panels = doc.querySelectorAll('[id^=partcase_]');
    for (var i = 0; i < panels.length; i++) {
        var panel = panels[i], parts = panel.querySelectorAll('[partId]');
        for (var j = 0; j < parts.length; j++) partBar(doc, panel, parts[j], j, parts.length);
        panelBar(doc, panel);
    }
}
function partBar(doc, panel, part, index, count) {
    var id = part.getAttribute('partId'), q = 'ctrlid=' + encodeURIComponent(id), bar = doc.createElement('div');
    bar.style.cssText = 'background:#ffd;border:1px dashed #c90;font:12px sans-serif;padding:2px';
    bar.appendChild(doc.createTextNode(part.getAttribute('partTitle') + ' '));
    link(doc, bar, '设置', function () { openDialog('PartConfig/Setting.aspx', q + '&partname=' + encodeURIComponent(part.getAttribute('partName'))); });
    link(doc, bar, '样式', function () { openDialog('PartConfig/Style.aspx', q); });
    link(doc, bar, '浮动', function () { openDialog('PartConfig/Float.aspx', q); });
    link(doc, bar, '高级', function () { openDialog('PartConfig/StyleAdv.aspx', q); });
    link(doc, bar, '绑定', function () { openDialog('PartMgmt/BindContent.aspx', q); });
    link(doc, bar, '内容', function () { openContent(q); });
    if (index > 0) link(doc, bar, '上移', function () { pageOp('movectrl', q + '&panelid=' + panel.id + '&idx=' + (index - 1)); });
    if (index < count - 1) link(doc, bar, '下移', function () { pageOp('movectrl', q + '&panelid=' + panel.id + '&idx=' + (index + 2)); });
    if (part.getAttribute('partFloat') == 'True') link(doc, bar, '取消浮动', function () { pageOp('endfloat', q); });
    link(doc, bar, '删除', function () { if (confirm('删除部件“' + part.getAttribute('partTitle') + '”?')) pageOp('remctrl', q); });
    part.parentNode.insertBefore(bar, part);
}
function panelBar(doc, panel) {
    var bar = doc.createElement('div'), list = doc.createElement('select'), tools = field('toolbox').options;
    bar.style.cssText = 'background:#eef;border:1px dashed #69c;font:12px sans-serif;padding:2px';
    bar.appendChild(doc.createTextNode(panel.id + ' '));
    for (var i = 0; i < tools.length; i++) list.options.add(new Option(tools[i].text, tools[i].value));
    bar.appendChild(list);
    link(doc, bar, ' 添加部件', function () {
        pageOp('addctrl', 'partname=' + encodeURIComponent(list.value) + '&panelid=' + panel.id + '&idx=' + panel.querySelectorAll('[partId]').length);
    });
    panel.appendChild(bar);
}
function attributes() { openDialog('PageMgmt/PageAttributes.aspx', ''); }
</script>
</head>
<body onload="loadPage()">
<form id="form1" runat="server">
<asp:HiddenField ID="hfPagePath" runat="server" />
<asp:HiddenField ID="hfSiteRootUrl" runat="server" />
<asp:HiddenField ID="hfFactoryRootUrl" runat="server" />
<p><asp:Label ID="lbInfo" runat="server" ForeColor="Red" />
<a href="javascript:void(0)" onclick="attributes()">页面属性</a> <a href="javascript:void(0)" onclick="loadPage()">刷新</a></p>
</form>
<select id="toolbox" style="display:none"><% foreach (System.Xml.XmlElement tool in new Allavia.Quick.XmlDoc(Allavia.WebIntelli.Common.Common.GetPath("ToolBoxDefineFile")).GetNodes("//toolNode")) { %>
<option value="<%: tool.GetAttribute("id") %>"><%: tool.GetAttribute("caption") %></option><% } %>
</select>
<iframe id="pageFrame" style="width:100%;height:600px;border:1px solid #888"></iframe>
</body>
</html>
