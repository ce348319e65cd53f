<%@ Page Language="C#" AutoEventWireup="true" Inherits="_Default" %>
<% string site = HttpUtility.UrlEncode(Request.QueryString["sitename"] ?? ""); %>
<!DOCTYPE html>
<html>
<head><title>管理控制台</title></head>
<body>
<h1>管理控制台</h1>
<p>当前站点：<%: Request.QueryString["sitename"] %></p>
<ul>
<li><a href="SiteManage/SiteOp.aspx?optype=list">站点列表</a></li>
<li><a href="SiteManage/SiteOp.aspx?optype=detail&amp;sitename=<%= site %>">站点信息</a></li>
<li><a href="TemplateOperate.aspx?optype=listsitetemp">站点模板</a></li>
<li><a href="ColumnManage/ColumnTree.aspx?sitename=<%= site %>">栏目管理</a></li>
<li><a href="FileManage/FileTree.aspx?sitename=<%= site %>">文件管理</a></li>
<li><a href="WebSiteManage/MainPageEditor.aspx?sitename=<%= site %>&amp;path=~%5CDefault.aspx">首页编辑</a></li>
<li><a href="PageMgmt/PageAttributes.aspx?sitename=<%= site %>&amp;pagepath=~%5CDefault.aspx">首页属性</a></li>
<li><a href="ChangePwd.aspx">修改密码</a></li>
<li><a href="Install/Install.aspx">安装</a></li>
</ul>
</body>
</html>
