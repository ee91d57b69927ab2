<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.msgfocus" %>
<%@ Register TagPrefix="uc" TagName="header" Src="Mod/header.ascx" %>
<%@ Register TagPrefix="uc" TagName="footer" Src="Mod/footer.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>置顶区</title>
<link rel="stylesheet" href="css/style.css">
<script src="js/common.js"></script>
</head>
<body>
<form runat="server">
<uc:header id="header" runat="server" />
<p><a href="default.aspx">留言板</a> &gt; 置顶区</p>
<asp:Label id="lblMsg" runat="server" />
<p>第<asp:Label id="lblCurrentIndex1" runat="server" />/<asp:Label id="lblPageCount1" runat="server" />页
<asp:LinkButton id="btnFirstPage1" runat="server" CommandArgument="FirstPage">首页</asp:LinkButton>
<asp:LinkButton id="btnPrevPage1" runat="server" CommandArgument="PrevPage">上页</asp:LinkButton>
<asp:LinkButton id="btnNextPage1" runat="server" CommandArgument="NextPage">下页</asp:LinkButton>
<asp:LinkButton id="btnLastPage1" runat="server" CommandArgument="LastPage">末页</asp:LinkButton>
<asp:TextBox id="txtGoPage1" runat="server" Columns="3" /><asp:Button id="btnGoPage1" runat="server" Text="转到" /></p>
<asp:Repeater id="dlMsgboard" runat="server"><ItemTemplate>
<table width="100%" class="msg"><tr><td valign=top width=50><a href='getmsglist.aspx?uid=<%# DataBinder.Eval(Container.DataItem,"postuid") %>'><img class="img-icon1" width=40 src='<%# GetUserImageUrl(DataBinder.Eval(Container.DataItem,"userlogo")) %>'></a></td>
<td valign=top><%# GetDes(DataBinder.Eval(Container.DataItem,"msgid"), DataBinder.Eval(Container.DataItem,"content"), DataBinder.Eval(Container.DataItem,"photo"), DataBinder.Eval(Container.DataItem,"postuid"), DataBinder.Eval(Container.DataItem,"posttime")) %><br>
<span class="text-dark"><a href='getmsglist.aspx?uid=<%# DataBinder.Eval(Container.DataItem,"postuid") %>'><%# Server.HtmlEncode(DataBinder.Eval(Container.DataItem,"username").ToString()) %></a> 发于 <%# DataBinder.Eval(Container.DataItem,"posttime") %></span>
<a href='response.aspx?msgid=<%# DataBinder.Eval(Container.DataItem,"msgid") %>'>回应(<%# GetResponseCNT(DataBinder.Eval(Container.DataItem,"msgid")) %>)</a> <%# GetMoveBar(DataBinder.Eval(Container.DataItem,"msgid"), DataBinder.Eval(Container.DataItem,"movetime")) %></td></tr></table>
</ItemTemplate></asp:Repeater>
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
