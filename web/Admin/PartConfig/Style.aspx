<%@ Page Language="C#" AutoEventWireup="true" Inherits="PartConfig_Style" %>
<!DOCTYPE html>
<html>
<head><title>样式与边框</title>
<script type="text/javascript">
// Fills a list with the templates TemplateOperate gives, and keeps the chosen one in a hidden field.
function loadTemplates(listId, hiddenId, query, first) {
    var x = new XMLHttpRequest(), list = document.getElementById(listId), hidden = document.getElementById(hiddenId);
    x.open('GET', '../TemplateOperate.aspx?' + query, false);
    x.send(null);
    var items = x.responseText.indexOf('ok;') == 0 ? eval('(' + (x.responseText.substring(3) || '[]') + ')') : [];
    if (first) items.unshift(first);
    for (var i = 0; i < items.length; i++) list.options.add(new Option(items[i].title, items[i].name));
    list.value = hidden.value;
    list.onchange = function () { hidden.value = list.value; };
}
function setColor(input) {
    var c = input.value.replace('#', '');
    document.getElementById('hfBdColor').value = c;
    input.style.background = '#' + c;
}
window.onload = function () {
    loadTemplates('lstBorder', 'hfBdTemp', 'optype=listbordertemp', { name: 'b000', title: '无边框' });
    loadTemplates('lstStyle', 'hfSyTemp', 'optype=liststyletemp&partname=' + encodeURIComponent(document.getElementById('hfPartName').value));
};
</script>
</head>
<body>
<form id="form1" runat="server">
<h3><asp:Label ID="lbPartName" runat="server" /></h3>
<asp:HiddenField ID="hfPartName" runat="server" />
<asp:HiddenField ID="hfBdTemp" runat="server" />
<asp:HiddenField ID="hfSyTemp" runat="server" />
<asp:HiddenField ID="hfBdColor" runat="server" />
<p>边框：<select id="lstBorder"></select> 颜色：<input type="text" id="sltBdColor" runat="server" onchange="setColor(this)" /></p>
<p>部件样式：<select id="lstStyle"></select></p>
<p>标题：<asp:TextBox ID="tbTitleText" runat="server" /></p>
<p>更多链接：<asp:DropDownList ID="lstMoreLinkMode" runat="server">
<asp:ListItem Value="0">页眉显示标题</asp:ListItem>
<asp:ListItem Value="1">页眉标题为链接</asp:ListItem>
<asp:ListItem Value="2">页眉右侧显示链接</asp:ListItem>
<asp:ListItem Value="3">页脚左侧显示链接</asp:ListItem>
<asp:ListItem Value="4">页脚右侧显示链接</asp:ListItem>
</asp:DropDownList>
文字：<asp:TextBox ID="tbMoreLinkShowText" runat="server" /> 地址：<asp:TextBox ID="tbMoreLinkUrl" runat="server" />
<asp:CheckBox ID="chkMoreNewOpen" runat="server" Text="新窗口打开" /></p>
<p>边距（上 左 右 下）：<asp:TextBox ID="tbMarginTop" runat="server" Width="40" /> <asp:TextBox ID="tbMarginLeft" runat="server" Width="40" />
<asp:TextBox ID="tbMarginRight" runat="server" Width="40" /> <asp:TextBox ID="tbMarginBottom" runat="server" Width="40" /></p>
<p>宽：<asp:TextBox ID="tbWidth" runat="server" Width="60" /> 高：<asp:TextBox ID="tbHeight" runat="server" Width="60" /></p>
<p><asp:Button ID="btnConfirm" runat="server" Text="确定" OnClick="btnConfirm_Click" /> <asp:Label ID="lbResult" runat="server" ForeColor="Red" /></p>
</form>
</body>
</html>
