<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.response" %>
<%@ Register TagPrefix="uc" TagName="header" Src="Mod/header.ascx" %>
<%@ Register TagPrefix="uc" TagName="footer" Src="Mod/footer.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>留言板回应</title>
<link rel="stylesheet" href="css/style.css">
<script src="js/common.js"></script>
</head>
<body>
<form runat="server">
<uc:header id="header" runat="server" />
<table width="100%"><tr><td valign=top>
<asp:Label id="lblMsgdetail" runat="server" />
<p><%= VoteLink1 %>&nbsp;&nbsp;<%= VoteLink2 %></p>
<asp:Label id="lblMessage" runat="server" />
<p>第<asp:Label id="lblCurrentIndex1" runat="server" />/<asp:Label id="lblPageCount1" runat="server" />页
<asp:LinkButton id="btnFirstPage1" runat="server" CommandArgument="FirstPage" CausesValidation="false">首页</asp:LinkButton>
<asp:LinkButton id="btnPrevPage1" runat="server" CommandArgument="PrevPage" CausesValidation="false">上页</asp:LinkButton>
<asp:LinkButton id="btnNextPage1" runat="server" CommandArgument="NextPage" CausesValidation="false">下页</asp:LinkButton>
<asp:LinkButton id="btnLastPage1" runat="server" CommandArgument="LastPage" CausesValidation="false">末页</asp:LinkButton>
<asp:TextBox id="txtGoPage1" runat="server" Columns="3" /><asp:Button id="btnGoPage1" runat="server" Text="转到" CausesValidation="false" /></p>
<asp:Repeater id="dlResponse" runat="server"><ItemTemplate>
<table width="100%" class="response"><tr><td valign=top width=50><img class="img-icon1" width=40 src='<%# GetUserImageUrl(DataBinder.Eval(Container.DataItem,"userlogo")) %>'></td>
<td valign=top><%# GetDes(DataBinder.Eval(Container.DataItem,"fid"), DataBinder.Eval(Container.DataItem,"feedback"), "", DataBinder.Eval(Container.DataItem,"postuid"), DataBinder.Eval(Container.DataItem,"posttime"), 2, false) %><br>
<span class="text-dark"><a href='getmsglist.aspx?uid=<%# DataBinder.Eval(Container.DataItem,"postuid") %>'><%# Server.HtmlEncode(DataBinder.Eval(Container.DataItem,"username").ToString()) %></a> 回应于 <%# DataBinder.Eval(Container.DataItem,"posttime") %></span></td></tr></table>
</ItemTemplate></asp:Repeater>
<p>回应:<br><asp:TextBox id="txtFeedBack" runat="server" TextMode="MultiLine" Rows="4" Columns="70" />
<asp:RequiredFieldValidator id="rfvFeedBack" runat="server" ControlToValidate="txtFeedBack" ErrorMessage="请输入回应内容!" Display="Dynamic" CssClass="text-alert" /><br>
<asp:Button id="btnFeedBack" runat="server" Text="回应" /></p>
</td><td valign=top width=160>
<a href="newmsg.aspx">写留言</a><br>
<a href="default.aspx">留言板</a><br>
<a href="msgfocus.aspx">置顶区(<%= GetFocusCNT() %>)</a><br>
<a href="silkmagz.aspx?atype=2">精华区(<%= GetJinghuaCNT() %>)</a><br>
<a href="msgsearch.aspx">搜索</a><br><br>
<%= HisCatalog %>
</td></tr></table>
<uc:footer id="footer" runat="server" />
</form>
</body>
</html>
