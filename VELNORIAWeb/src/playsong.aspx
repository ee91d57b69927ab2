<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.playsong" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>音乐盒</title>
<link rel="stylesheet" href="css/style.css">
<script src="js/common.js"></script>
</head>
<body>
<form runat="server">
<asp:Label id="lblMsg" runat="server" />
<asp:Panel id="panelMusicbox" runat="server">
<asp:Label id="lblMusicbox" runat="server" />
<asp:LinkButton id="lbOpen" runat="server">[歌词]</asp:LinkButton><asp:LinkButton id="lbClose" runat="server">[收起歌词]</asp:LinkButton>
<asp:Label id="lblLyric" runat="server" />
<p>听众：</p>
<asp:DataList id="dlOrderuser" runat="server" RepeatColumns="4" RepeatDirection="Horizontal"><ItemTemplate>
<%# GetUserImageLink(DataBinder.Eval(Container.DataItem,"photo")) %><br>
<a href='getmsglist.aspx?uid=<%# DataBinder.Eval(Container.DataItem,"orderuid") %>' target=_blank><%# GetSubString(DataBinder.Eval(Container.DataItem,"username"), 8) %></a><br>
<span class=text-2><%# GetOrdertime(DataBinder.Eval(Container.DataItem,"ordertime")) %></span>
</ItemTemplate></asp:DataList>
</asp:Panel>
</form>
</body>
</html>
