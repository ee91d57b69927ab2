<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.addressbook" %>
<%@ Register TagPrefix="uc" TagName="header" Src="Mod/header.ascx" %>
<%@ Register TagPrefix="uc" TagName="footer" Src="Mod/footer.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>电话本</title>
<link rel="stylesheet" href="css/style.css">
<script src="js/common.js"></script>
</head>
<body>
<form runat="server">
<uc:header id="header" runat="server" />
<p><asp:Label id="lblStatinfo" runat="server" />&nbsp;&nbsp;排序：<asp:DropDownList id="ddlOrdertype" runat="server" AutoPostBack="true" /></p>
<table class="addressbook">
<tr><th>照片</th><th>姓名</th><th>所在地</th><th>联系方式</th><th>个人简介</th><th>注册</th><th>最近登陆</th></tr>
<asp:Repeater id="dlAddress" runat="server"><ItemTemplate>
<tr><td valign=top><img src='<%# GetUserImageUrl(DataBinder.Eval(Container.DataItem,"photo")) %>' width=80></td>
<td valign=top><a href='getmsglist.aspx?uid=<%# DataBinder.Eval(Container.DataItem,"userid") %>'><%# Server.HtmlEncode(DataBinder.Eval(Container.DataItem,"username").ToString()) %></a></td>
<td valign=top><%# Server.HtmlEncode(DataBinder.Eval(Container.DataItem,"location").ToString()) %></td>
<td valign=top><%# GetContactInfo(DataBinder.Eval(Container.DataItem,"email"), DataBinder.Eval(Container.DataItem,"imaccount"), DataBinder.Eval(Container.DataItem,"tel")) %></td>
<td valign=top><%# GetFormatText(DataBinder.Eval(Container.DataItem,"introduction")) %></td>
<td valign=top><%# GetShortDT(DataBinder.Eval(Container.DataItem,"regtime")) %></td>
<td valign=top><%# GetShortDT(DataBinder.Eval(Container.DataItem,"lastlogin")) %></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<uc:footer id="footer" runat="server" />
</form>
</body>
</html>
