<%@ Page Language="C#" AutoEventWireup="true" Inherits="PartMgmt_BindContent" %>
<!DOCTYPE html>
<html>
<head><title>绑定内容</title>
<script type="text/javascript">
function field(id) { return document.getElementById(id); }
// SelectColumn calls this with the chosen column's name.
function columnChosen(name) { if (name) { field('hfNewName').value = name; __doPostBack('btnSelect', ''); } }
function selectColumn() {
    var site = /[?&]sitename=([^&]*)/.exec(location.search);
    window.open('../PartConfig/SelectColumn.aspx?sitename=' + (site ? site[1] : ''), '_blank', 'width=360,height=360');
    return false;
}
function newColumn() {
    var n = prompt('新栏目名称', ''), t = n && prompt('新栏目标题', field('hfVirColTitle').value);
    if (!t) return false;
    field('hfNewName').value = n;
    field('hfNewTitle').value = t;
    return true;
}
// Row buttons carry the part field as "name;type;title" in their nameType attribute.
function bindField(btn) {
    var c = prompt('内容字段（名称;类型）', '');
    if (!c) return false;
    field('hfPartField').value = btn.getAttribute('nameType');
    field('hfContField').value = c;
    return true;
}
function createField(btn) { field('hfPartField').value = btn.getAttribute('nameType'); return true; }
</script>
</head>
<body>
<form id="form1" runat="server">
<h3><asp:Label ID="lbPartName" runat="server" /></h3>
<asp:HiddenField ID="hfVirColTitle" runat="server" />
<asp:HiddenField ID="hfOldName" runat="server" />
<asp:HiddenField ID="hfNewName" runat="server" />
<asp:HiddenField ID="hfNewTitle" runat="server" />
<asp:HiddenField ID="hfTitle" runat="server" />
<asp:HiddenField ID="hfPartField" runat="server" />
<asp:HiddenField ID="hfContField" runat="server" />
<p><asp:Button ID="btnSelect" runat="server" Text="选择栏目" UseSubmitBehavior="false" OnClientClick="return selectColumn();" OnClick="btnSelect_Click" />
<asp:Button ID="btnNewCol" runat="server" Text="新建栏目" OnClientClick="return newColumn();" OnClick="btnNewCol_Click" /></p>
<asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false">
<Columns>
<asp:BoundField DataField="pShow" HeaderText="部件字段" />
<asp:BoundField DataField="cShow" HeaderText="栏目字段" />
<asp:TemplateField>
<ItemTemplate>
<asp:Button ID="btnBind" runat="server" Text="绑定" OnClientClick="return bindField(this);" OnClick="btnBind_Click" />
<asp:Button ID="btnCreateField" runat="server" Text="新建字段" OnClientClick="return createField(this);" OnClick="btnCreateField_Click" />
</ItemTemplate>
</asp:TemplateField>
</Columns>
</asp:GridView>
<p><asp:Button ID="btnConfirm" runat="server" Text="确定" OnClick="btnConfirm_Click" /> <asp:Label ID="lbResult" runat="server" ForeColor="Red" /></p>
</form>
</body>
</html>
