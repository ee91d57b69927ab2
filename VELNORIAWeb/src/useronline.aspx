<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.useronline" %>
<%@ Register TagPrefix="uc" TagName="header" Src="Mod/header.ascx" %>
<%@ Register TagPrefix="uc" TagName="footer" Src="Mod/footer.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>在线列表</title>
<link rel="stylesheet" href="css/style.css">
<script src="js/common.js"></script>
</head>
<body>
<form runat="server">
<uc:header id="header" runat="server" />
<asp:Label id="lblMsg" runat="server" />
<p><asp:Label id="lblStatinfo" runat="server" />&nbsp;&nbsp;排序：<asp:DropDownList id="ddlOrdertype" runat="server" AutoPostBack="true" /></p>
<table class="useronline">
<tr><th>用户</th><th>访问内容</th><th>状态</th><%= IPSourceTitle %></tr>
<asp:Repeater id="dlUseronline" runat="server"><ItemTemplate>
<tr><td valign=top><%# GetUserLink(DataBinder.Eval(Container.DataItem,"visitoruid"), DataBinder.Eval(Container.DataItem,"visitorname")) %></td>
<td valign=top><%# DataBinder.Eval(Container.DataItem,"lastpage") %></td>
<td valign=top><%# GetUserStatus(DataBinder.Eval(Container.DataItem,"refreshtime")) %></td>
<%# ShowIPSource(DataBinder.Eval(Container.DataItem,"loginip")) %></tr>
</ItemTemplate></asp:Repeater>
</table>
<uc:footer id="footer" runat="server" />
</form>
</body>
</html>
