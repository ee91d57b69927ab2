<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.Default" %>
<%@ Register TagPrefix="uc" TagName="header" Src="Mod/header.ascx" %>
<%@ Register TagPrefix="uc" TagName="footer" Src="Mod/footer.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>留言板</title>
<link rel="stylesheet" href="css/style.css">
<script src="js/common.js"></script>
</head>
<body>
<form runat="server">
<uc:header id="header" runat="server" />
<table width="100%"><tr><td valign="top">
<p><asp:Label id="lblTitle" runat="server" />&nbsp;&nbsp;<a href="newmsg.aspx">写留言</a>&nbsp;&nbsp;排序：<asp:DropDownList id="ddlOrdertype" runat="server" AutoPostBack="true" /></p>
<%= GetFirstFocus() %>
<p>第<asp:Label id="lblCurrentIndex1" runat="server" />/<asp:Label id="lblPageCount1" runat="server" />页
<asp:LinkButton id="btnFirstPage1" runat="server" CommandArgument="FirstPage">首页</asp:LinkButton>
<asp:LinkButton id="btnPrevPage1" runat="server" CommandArgument="PrevPage">上页</asp:LinkButton>
<asp:LinkButton id="btnNextPage1" runat="server" CommandArgument="NextPage">下页</asp:LinkButton>
<asp:LinkButton id="btnLastPage1" runat="server" CommandArgument="LastPage">末页</asp:LinkButton>
<asp:TextBox id="txtGoPage1" runat="server" Columns="3" /><asp:Button id="btnGoPage1" runat="server" Text="转到" /></p>
<asp:Repeater id="dlMsgboard" runat="server"><ItemTemplate>
<table class="msg" width="100%"><tr><td valign=top width=90><img src='<%# GetUserImageUrl(DataBinder.Eval(Container.DataItem,"userlogo")) %>' width=80><br>
<a href='getmsglist.aspx?uid=<%# DataBinder.Eval(Container.DataItem,"postuid") %>'><%# Server.HtmlEncode(DataBinder.Eval(Container.DataItem,"username").ToString()) %></a></td>
<td valign=top><%# GetDes(DataBinder.Eval(Container.DataItem,"msgid"), DataBinder.Eval(Container.DataItem,"content"), DataBinder.Eval(Container.DataItem,"photo"), DataBinder.Eval(Container.DataItem,"postuid"), DataBinder.Eval(Container.DataItem,"posttime")) %>
<p align=right class="text-dark"><%# DataBinder.Eval(Container.DataItem,"posttime") %>&nbsp;&nbsp;<a href='response.aspx?msgid=<%# DataBinder.Eval(Container.DataItem,"msgid") %>'>回应</a>(<%# GetResponseCNT(DataBinder.Eval(Container.DataItem,"msgid")) %>)</p></td></tr></table><hr>
</ItemTemplate></asp:Repeater>
<p>第<asp:Label id="lblCurrentIndex2" runat="server" />/<asp:Label id="lblPageCount2" runat="server" />页
<asp:LinkButton id="btnFirstPage2" runat="server" CommandArgument="FirstPage">首页</asp:LinkButton>
<asp:LinkButton id="btnPrevPage2" runat="server" CommandArgument="PrevPage">上页</asp:LinkButton>
<asp:LinkButton id="btnNextPage2" runat="server" CommandArgument="NextPage">下页</asp:LinkButton>
<asp:LinkButton id="btnLastPage2" runat="server" CommandArgument="LastPage">末页</asp:LinkButton>
<asp:TextBox id="txtGoPage2" runat="server" Columns="3" /><asp:Button id="btnGoPage2" runat="server" Text="转到" /></p>
<p><asp:Label id="lblTitlecopy" runat="server" /></p>
</td><td valign="top" width="160">
<p><a href="msgfocus.aspx">置顶区</a>(<%= GetFocusCNT() %>)<br><a href="silkmagz.aspx?atype=2">精华区</a>(<%= GetJinghuaCNT() %>)</p>
<p>留言档案<br><%= HisCatalog %></p>
</td></tr></table>
<uc:footer id="footer" runat="server" />
</form>
</body>
</html>
