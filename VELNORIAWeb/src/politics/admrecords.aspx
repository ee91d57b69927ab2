<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.politics.admrecords" %>
<%@ Register TagPrefix="uc" TagName="header" Src="../Mod/header.ascx" %>
<%@ Register TagPrefix="uc" TagName="footer" Src="../Mod/footer.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>站务知情</title>
<link rel="stylesheet" href="../css/style.css">
<script src="../js/common.js"></script>
</head>
<body>
<form runat="server">
<uc:header id="header" runat="server" />
<p><a href="election.aspx">版主选举</a>&nbsp;|&nbsp;<a href="useradm.aspx">成员管理</a>&nbsp;|&nbsp;<b>站务知情</b><%= entguardsetlink %>&nbsp;&nbsp;排序：<asp:DropDownList id="ddlOrdertype" runat="server" AutoPostBack="true" /></p>
<asp:Label id="lblMsg" runat="server" />
<p>第<asp:Label id="lblCurrentIndex1" runat="server" />/<asp:Label id="lblPageCount1" runat="server" />页 (每页<%= sPageSize %>条)
<asp:LinkButton id="btnFirstPage1" runat="server" CommandArgument="FirstPage">首页</asp:LinkButton>
<asp:LinkButton id="btnPrevPage1" runat="server" CommandArgument="PrevPage">上页</asp:LinkButton>
<asp:LinkButton id="btnNextPage1" runat="server" CommandArgument="NextPage">下页</asp:LinkButton>
<asp:LinkButton id="btnLastPage1" runat="server" CommandArgument="LastPage">末页</asp:LinkButton>
<asp:TextBox id="txtGoPage1" runat="server" Columns="3" /><asp:Button id="btnGoPage1" runat="server" Text="转到" /></p>
<table>
<tr><th>时间</th><th>版主</th><th>操作</th></tr>
<asp:Repeater id="dlAdmlog" runat="server"><ItemTemplate>
<tr><td><%# DataBinder.Eval(Container.DataItem,"logtime","{0:yyyy-MM-dd HH:mm}") %></td>
<td><a href="../getmsglist.aspx?uid=<%# DataBinder.Eval(Container.DataItem,"loguid") %>"><%# HttpUtility.HtmlEncode(DataBinder.Eval(Container.DataItem,"loguser").ToString()) %></a></td>
<td><%# HttpUtility.HtmlEncode(DataBinder.Eval(Container.DataItem,"admlog").ToString()) %></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<p>第<asp:Label id="lblCurrentIndex2" runat="server" />/<asp:Label id="lblPageCount2" runat="server" />页
<asp:LinkButton id="btnFirstPage2" runat="server" CommandArgument="FirstPage">首页</asp:LinkButton>
<asp:LinkButton id="btnPrevPage2" runat="server" CommandArgument="PrevPage">上页</asp:LinkButton>
<asp:LinkButton id="btnNextPage2" runat="server" CommandArgument="NextPage">下页</asp:LinkButton>
<asp:LinkButton id="btnLastPage2" runat="server" CommandArgument="LastPage">末页</asp:LinkButton>
<asp:TextBox id="txtGoPage2" runat="server" Columns="3" /><asp:Button id="btnGoPage2" runat="server" Text="转到" /></p>
<uc:footer id="footer" runat="server" />
</form>
</body>
</html>
