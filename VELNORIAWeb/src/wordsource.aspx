<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.wordsource" %>
<%@ Register TagPrefix="uc" TagName="header" Src="Mod/header.ascx" %>
<%@ Register TagPrefix="uc" TagName="footer" Src="Mod/footer.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>词源</title>
<link rel="stylesheet" href="css/style.css">
<script src="js/common.js"></script>
</head>
<body>
<form runat="server">
<uc:header id="header" runat="server" />
<p><asp:Label id="lblTitle" runat="server" />（共<%= total %>条）</p>
<asp:Panel id="pMenu" runat="server"><a href="wordsource.aspx?op=1&amp;wid=<%= wordID %>">添加/删除词源</a>&nbsp;&nbsp;<a href="glossary.aspx">返回词汇表</a></asp:Panel>
<asp:Panel id="pMaintenance" runat="server">留言id：<asp:TextBox id="txtMsgid" runat="server" Columns="10" />
<asp:Button id="btnOn" runat="server" Text="添加" /> <asp:Button id="btnOff" runat="server" Text="删除" /></asp:Panel>
<asp:Label id="lblMsg" runat="server" />
<p>第<asp:Label id="lblCurrentIndex1" runat="server" />/<asp:Label id="lblPageCount1" runat="server" />页
<asp:LinkButton id="btnFirstPage1" runat="server" CommandArgument="FirstPage">首页</asp:LinkButton>
<asp:LinkButton id="btnPrevPage1" runat="server" CommandArgument="PrevPage">上页</asp:LinkButton>
<asp:LinkButton id="btnNextPage1" runat="server" CommandArgument="NextPage">下页</asp:LinkButton>
<asp:LinkButton id="btnLastPage1" runat="server" CommandArgument="LastPage">末页</asp:LinkButton>
<asp:TextBox id="txtGoPage1" runat="server" Columns="3" /><asp:Button id="btnGoPage1" runat="server" Text="转到" /></p>
<asp:Panel id="fy1" runat="server" />
<table class="msgboard">
<asp:Repeater id="dlMsgboard" runat="server"><ItemTemplate>
<tr><td valign=top width=60><a href='getmsglist.aspx?uid=<%# DataBinder.Eval(Container.DataItem,"postuid") %>'><img class='img-member' src='<%# GetUserImageUrl(DataBinder.Eval(Container.DataItem,"userlogo")) %>'><br><%# HttpUtility.HtmlEncode(DataBinder.Eval(Container.DataItem,"username").ToString()) %></a></td>
<td valign=top><a href='response.aspx?msgid=<%# DataBinder.Eval(Container.DataItem,"msgid") %>'>#<%# DataBinder.Eval(Container.DataItem,"msgid") %></a> <%# DataBinder.Eval(Container.DataItem,"posttime") %> 回应(<%# GetResponseCNT(DataBinder.Eval(Container.DataItem,"msgid")) %>)<br>
<%# GetDes(DataBinder.Eval(Container.DataItem,"msgid"), DataBinder.Eval(Container.DataItem,"content"), DataBinder.Eval(Container.DataItem,"photo"), DataBinder.Eval(Container.DataItem,"postuid"), DataBinder.Eval(Container.DataItem,"posttime")) %></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<p>第<asp:Label id="lblCurrentIndex2" runat="server" />/<asp:Label id="lblPageCount2" runat="server" />页
<asp:LinkButton id="btnFirstPage2" runat="server" CommandArgument="FirstPage">首页</asp:LinkButton>
<asp:LinkButton id="btnPrevPage2" runat="server" CommandArgument="PrevPage">上页</asp:LinkButton>
<asp:LinkButton id="btnNextPage2" runat="server" CommandArgument="NextPage">下页</asp:LinkButton>
<asp:LinkButton id="btnLastPage2" runat="server" CommandArgument="LastPage">末页</asp:LinkButton>
<asp:TextBox id="txtGoPage2" runat="server" Columns="3" /><asp:Button id="btnGoPage2" runat="server" Text="转到" /></p>
<asp:Label id="lblTitlecopy" runat="server" />
<uc:footer id="footer" runat="server" />
</form>
</body>
</html>
