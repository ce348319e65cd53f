<%@ Page Language="C#" AutoEventWireup="true" Inherits="ColumnManage_ContentList" %>
<!DOCTYPE html>
<html>
<head><title>内容列表</title></head>
<body>
<form id="form1" runat="server">
<p><asp:Label ID="lbColumnPath" runat="server" /> <asp:Label ID="lbInfo" runat="server" ForeColor="Red" /></p>
<p><asp:Button ID="btnAdd" runat="server" Text="添加" Enabled="false" OnClick="btnAdd_Click" />
<asp:Button ID="btnHide" runat="server" Text="隐藏" OnClick="btnHide_Click" />
<asp:Button ID="btnExpose" runat="server" Text="显示" OnClick="btnExpose_Click" />
<asp:Button ID="btnDelete" runat="server" Text="删除" OnClick="btnDelete_Click" /></p>
<asp:GridView ID="gvContentList" runat="server" AllowPaging="true" PageSize="20" OnRowCreated="gvContentList_RowCreated" OnPageIndexChanging="gvContentList_PageIndexChanging">
<Columns>
<asp:TemplateField>
<HeaderTemplate><asp:CheckBox ID="allCheck" runat="server" AutoPostBack="true" OnCheckedChanged="allCheck_CheckedChanged" /></HeaderTemplate>
<ItemTemplate><asp:CheckBox ID="ItemCheck" runat="server" /><input type="hidden" id="hfRecId" runat="server" value='<%# Eval("编号") %>' /></ItemTemplate>
</asp:TemplateField>
<asp:TemplateField>
<ItemTemplate><a href='<%# "ContentEdit.aspx?optype=editcontent&sitename=" + Server.UrlEncode(Request.QueryString["sitename"]) + "&colname=" + Server.UrlEncode(Request.QueryString["colname"]) + "&recid=" + Eval("编号") %>'>编辑</a></ItemTemplate>
</asp:TemplateField>
</Columns>
</asp:GridView>
</form>
</body>
</html>
