<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.politics.useradm" %>
<%@ Register TagPrefix="uc" TagName="header" Src="../Mod/header.ascx" %>
<%@ Register TagPrefix="uc" TagName="footer" Src="../Mod/footer.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>成员管理</title>
<link rel="stylesheet" href="../css/style.css">
<script src="../js/common.js"></script>
</head>
<body>
<form runat="server">
<uc:header id="header" runat="server" />
<p><a href="election.aspx">版主选举</a>&nbsp;|&nbsp;<b>成员管理</b>&nbsp;|&nbsp;<a href="admrecords.aspx">站务知情</a><%= entguardsetlink %></p>
<p><asp:Label id="lblStatinfo" runat="server" />&nbsp;&nbsp;注册未满<%= rmusertimewindow %>小时的成员可删除或合并。</p>
<asp:Label id="lblMsg" runat="server" />
<table>
<tr><th>成员</th><th>注册</th><th>XP</th><th>LY</th><th>HY</th><th>CT</th><th>CY</th><th>DY</th><th>BJ</th><th>FG</th><th>DB</th><th>TP</th><th>CH</th><th>CZ</th><th>最近登陆</th><th>操作</th></tr>
<asp:Repeater id="dlUserlist" runat="server"><ItemTemplate>
<tr><td><a href="../getmsglist.aspx?uid=<%# DataBinder.Eval(Container.DataItem,"userid") %>"><%# HttpUtility.HtmlEncode(DataBinder.Eval(Container.DataItem,"username").ToString()) %></a></td>
<td><%# GetShortDT(DataBinder.Eval(Container.DataItem,"regtime")) %></td>
<td><%# DataBinder.Eval(Container.DataItem,"dp") %></td><td><%# DataBinder.Eval(Container.DataItem,"ly") %></td>
<td><%# DataBinder.Eval(Container.DataItem,"hy") %></td><td><%# DataBinder.Eval(Container.DataItem,"ct") %></td>
<td><%# DataBinder.Eval(Container.DataItem,"cy") %></td><td><%# DataBinder.Eval(Container.DataItem,"dy") %></td>
<td><%# DataBinder.Eval(Container.DataItem,"bj") %></td><td><%# DataBinder.Eval(Container.DataItem,"fg") %></td>
<td><%# DataBinder.Eval(Container.DataItem,"db") %></td><td><%# DataBinder.Eval(Container.DataItem,"tp") %></td>
<td><%# DataBinder.Eval(Container.DataItem,"ch") %></td><td><%# DataBinder.Eval(Container.DataItem,"cz") %></td>
<td><%# GetShortDT(DataBinder.Eval(Container.DataItem,"lastlogin")) %></td>
<td><%# GetActionLink(DataBinder.Eval(Container.DataItem,"userid")) %></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<uc:footer id="footer" runat="server" />
</form>
</body>
</html>
