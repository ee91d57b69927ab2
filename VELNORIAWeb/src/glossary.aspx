<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.glossary" %>
<%@ Register TagPrefix="uc" TagName="header" Src="Mod/header.ascx" %>
<%@ Register TagPrefix="uc" TagName="footer" Src="Mod/footer.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>词汇表</title>
<link rel="stylesheet" href="css/style.css">
<script src="js/common.js"></script>
</head>
<body>
<form runat="server">
<uc:header id="header" runat="server" />
<asp:Label id="lblTitle" runat="server" /><asp:Label id="lblTitlecopy" runat="server" />
<p><a href="regword.aspx">登记词汇</a>&nbsp;&nbsp;排序：<asp:DropDownList id="ddlOrdertype" runat="server" AutoPostBack="true" /></p>
<asp:Label id="lblMsg" runat="server" />
<p>第<asp:Label id="lblCurrentIndex1" runat="server" />/<asp:Label id="lblPageCount1" runat="server" />页
<asp:LinkButton id="btnFirstPage1" runat="server" CommandArgument="FirstPage">首页</asp:LinkButton>
<asp:LinkButton id="btnPrevPage1" runat="server" CommandArgument="PrevPage">上页</asp:LinkButton>
<asp:LinkButton id="btnNextPage1" runat="server" CommandArgument="NextPage">下页</asp:LinkButton>
<asp:LinkButton id="btnLastPage1" runat="server" CommandArgument="LastPage">末页</asp:LinkButton>
<asp:TextBox id="txtGoPage1" runat="server" Columns="3" /><asp:Button id="btnGoPage1" runat="server" Text="转到" /></p>
<table class="glossary">
<asp:Repeater id="dlGlossary" runat="server"><ItemTemplate>
<tr><td><%# GetWordLink(DataBinder.Eval(Container.DataItem,"wordid"), DataBinder.Eval(Container.DataItem,"wordname"), DataBinder.Eval(Container.DataItem,"indextype")) %></td>
<td><%# GetActionLink(DataBinder.Eval(Container.DataItem,"wordid"), DataBinder.Eval(Container.DataItem,"reguid"), DataBinder.Eval(Container.DataItem,"regtime")) %></td></tr>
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
