<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.billindex" %>
<%@ Register TagPrefix="uc" TagName="header" Src="Mod/header.ascx" %>
<%@ Register TagPrefix="uc" TagName="footer" Src="Mod/footer.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>表决</title>
<link rel="stylesheet" href="css/style.css">
<script src="js/common.js"></script>
</head>
<body>
<form runat="server">
<uc:header id="header" runat="server" />
<p><a href="newbill.aspx">写动议</a>&nbsp;&nbsp;排序：<asp:DropDownList id="ddlOrdertype" runat="server" AutoPostBack="true" /></p>
<asp:Label id="lblMsg" runat="server" />
<p>第<asp:Label id="lblCurrentIndex1" runat="server" />/<asp:Label id="lblPageCount1" runat="server" />页
<asp:LinkButton id="btnFirstPage1" runat="server" CommandArgument="FirstPage">首页</asp:LinkButton>
<asp:LinkButton id="btnPrevPage1" runat="server" CommandArgument="PrevPage">上页</asp:LinkButton>
<asp:LinkButton id="btnNextPage1" runat="server" CommandArgument="NextPage">下页</asp:LinkButton>
<asp:LinkButton id="btnLastPage1" runat="server" CommandArgument="LastPage">末页</asp:LinkButton>
<asp:TextBox id="txtGoPage1" runat="server" Columns="3" /><asp:Button id="btnGoPage1" runat="server" Text="转到" /></p>
<table class="bill">
<asp:Repeater id="dlBill" runat="server"><ItemTemplate>
<tr><td valign="top"><%# GetShortDT(DataBinder.Eval(Container.DataItem,"posttime")) %></td>
<td valign="top"><%# GetTypesetText(DataBinder.Eval(Container.DataItem,"billid"), DataBinder.Eval(Container.DataItem,"content"), DataBinder.Eval(Container.DataItem,"status")) %></td>
<td valign="top"><%# GetBillStatus(DataBinder.Eval(Container.DataItem,"status"), DataBinder.Eval(Container.DataItem,"billid"), DataBinder.Eval(Container.DataItem,"postuid"), DataBinder.Eval(Container.DataItem,"posttime")) %></td></tr>
<tr><td></td><td colspan="2"><%# GetVoteStatics(DataBinder.Eval(Container.DataItem,"billid")) %><hr></td></tr>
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
