<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.newmsg" %>
<%@ Register TagPrefix="uc" TagName="header" Src="Mod/header.ascx" %>
<%@ Register TagPrefix="uc" TagName="footer" Src="Mod/footer.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>写留言</title>
<link rel="stylesheet" href="css/style.css">
<script src="js/common.js"></script>
</head>
<body>
<form runat="server" enctype="multipart/form-data">
<uc:header id="header" runat="server" />
<table width="100%"><tr><td valign=top>
<p>写留言 <span class="text-dark">(发布后 <%= timewindow %> 小时内可修订; 图片宽度超过 <%= maxwidth_photo %> 像素将被缩小)</span></p>
<asp:TextBox id="txtContent" runat="server" TextMode="MultiLine" Rows="10" Columns="70" />
<asp:RequiredFieldValidator id="rfvContent" runat="server" ControlToValidate="txtContent" ErrorMessage="请输入留言内容!" Display="Dynamic" CssClass="text-alert" />
<p><asp:Button id="btnLoadimg" runat="server" Text="贴图" CausesValidation="false" />
<asp:Button id="btnDelimg" runat="server" Text="不贴图" CausesValidation="false" />
<input type="file" id="fileImage" runat="server" /></p>
<p><asp:Button id="txtReg" runat="server" Text="发布" /></p>
<asp:Label id="lblMsg" runat="server" CssClass="text-alert" />
</td><td valign=top width=160>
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
