<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.songlist" %>
<%@ Register TagPrefix="uc" TagName="header" Src="Mod/header.ascx" %>
<%@ Register TagPrefix="uc" TagName="footer" Src="Mod/footer.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>音乐厅</title>
<link rel="stylesheet" href="css/style.css">
<script src="js/common.js"></script>
</head>
<body>
<form runat="server">
<uc:header id="header" runat="server" />
<p><a href="regsong.aspx">登记曲目</a>&nbsp;&nbsp;排序：<asp:DropDownList id="ddlOrdertype" runat="server" AutoPostBack="true" /></p>
<asp:Label id="lblMsg" runat="server" />
<p>第<asp:Label id="lblCurrentIndex1" runat="server" />/<asp:Label id="lblPageCount1" runat="server" />页
<asp:LinkButton id="btnFirstPage1" runat="server" CommandArgument="FirstPage">首页</asp:LinkButton>
<asp:LinkButton id="btnPrevPage1" runat="server" CommandArgument="PrevPage">上页</asp:LinkButton>
<asp:LinkButton id="btnNextPage1" runat="server" CommandArgument="NextPage">下页</asp:LinkButton>
<asp:LinkButton id="btnLastPage1" runat="server" CommandArgument="LastPage">末页</asp:LinkButton>
<asp:TextBox id="txtGoPage1" runat="server" Columns="3" /><asp:Button id="btnGoPage1" runat="server" Text="转到" /></p>
<table class="songlist">
<tr><th>歌名</th><th>演唱</th><th>点播人次</th><th>1h内</th><th>点播人数</th><th>最近点播</th><th>操作</th></tr>
<asp:Repeater id="dlSong" runat="server"><ItemTemplate>
<tr><td valign=top><%# GetMusicboxLink(DataBinder.Eval(Container.DataItem,"songid"), DataBinder.Eval(Container.DataItem,"songname")) %></td>
<td valign=top><%# GetSubString(DataBinder.Eval(Container.DataItem,"singer"), 12) %></td>
<td valign=top align=center><%# GetOrderInfo(DataBinder.Eval(Container.DataItem,"songid")) %></td>
<td valign=top><%# GetActionLink(DataBinder.Eval(Container.DataItem,"songid"), DataBinder.Eval(Container.DataItem,"postuid"), DataBinder.Eval(Container.DataItem,"posttime")) %></td></tr>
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
