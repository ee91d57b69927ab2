<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.politics.election" %>
<%@ Register TagPrefix="uc" TagName="header" Src="../Mod/header.ascx" %>
<%@ Register TagPrefix="uc" TagName="footer" Src="../Mod/footer.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>版主选举</title>
<link rel="stylesheet" href="../css/style.css">
<script src="../js/common.js"></script>
</head>
<body>
<form runat="server">
<uc:header id="header" runat="server" />
<p><b>版主选举</b>&nbsp;|&nbsp;<a href="useradm.aspx">成员管理</a>&nbsp;|&nbsp;<a href="admrecords.aspx">站务知情</a><%= entguardsetlink %></p>
<p>选举周期<%= strelectioncycle %>，选举日为<%= strelectionday %>；注册满<%= sTimewindow_politicalrights %>小时的成员有选举权和被选举权，每人最多投两票，
得票最多且不少于<%= votethreshold_banzhuzige %>票的两人为版主。</p>
<p><asp:Label id="lblStatinfo" runat="server" />&nbsp;&nbsp;排序：<asp:DropDownList id="ddlOrdertype" runat="server" AutoPostBack="true" /></p>
<asp:Label id="lblMsg" runat="server" />
<table>
<tr><th>成员</th><th></th><th>XP</th><th>LY</th><th>HY</th><th>CT</th><th>CY</th><th>DY</th><th>BJ</th><th>FG</th><th>DB</th><th>TP</th><th>CH</th><th>CZ</th><th>最近登陆</th><th>操作</th></tr>
<asp:Repeater id="dlCandidate" runat="server"><ItemTemplate>
<tr><td><a href="../getmsglist.aspx?uid=<%# DataBinder.Eval(Container.DataItem,"userid") %>"><%# HttpUtility.HtmlEncode(DataBinder.Eval(Container.DataItem,"username").ToString()) %></a></td>
<td><%# GetUserStatus(DataBinder.Eval(Container.DataItem,"userid")) %></td>
<td><%# DataBinder.Eval(Container.DataItem,"dp") %></td><td><%# DataBinder.Eval(Container.DataItem,"ly") %></td>
<td><%# DataBinder.Eval(Container.DataItem,"hy") %></td><td><%# DataBinder.Eval(Container.DataItem,"ct") %></td>
<td><%# DataBinder.Eval(Container.DataItem,"cy") %></td><td><%# DataBinder.Eval(Container.DataItem,"dy") %></td>
<td><%# DataBinder.Eval(Container.DataItem,"bj") %></td><td><%# DataBinder.Eval(Container.DataItem,"fg") %></td>
<td><%# DataBinder.Eval(Container.DataItem,"db") %></td><td><%# DataBinder.Eval(Container.DataItem,"tp") %></td>
<td><%# DataBinder.Eval(Container.DataItem,"ch") %></td><td><%# DataBinder.Eval(Container.DataItem,"cz") %></td>
<td><%# DataBinder.Eval(Container.DataItem,"lastlogin","{0:yyyy-MM-dd HH:mm}") %></td>
<td><%# GetActionLink(DataBinder.Eval(Container.DataItem,"userid")) %></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<p>XP 得票 LY 留言 HY 回应 CT 猜图 CY 猜应 DY 动议 BJ 表决 FG 发歌 DB 点播 TP 投票 CH 词汇 CZ 词注</p>
<uc:footer id="footer" runat="server" />
</form>
</body>
</html>
