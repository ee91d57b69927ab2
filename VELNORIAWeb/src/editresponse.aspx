<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.editresponse" %>
<%@ Register TagPrefix="uc" TagName="header" Src="Mod/header.ascx" %>
<%@ Register TagPrefix="uc" TagName="footer" Src="Mod/footer.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>修订回应</title>
<link rel="stylesheet" href="css/style.css">
<script src="js/common.js"></script>
</head>
<body>
<form runat="server">
<uc:header id="header" runat="server" />
<table width="100%"><tr><td valign=top>
<p>修订回应 (fid:<%= FID %>) &nbsp;<a href='response.aspx?msgid=<%= MID %>'>返回</a></p>
<asp:TextBox id="txtResponse" runat="server" TextMode="MultiLine" Rows="4" Columns="70" />
<asp:RequiredFieldValidator id="rfvContent" runat="server" ControlToValidate="txtResponse" ErrorMessage="请输入回应内容!" Display="Dynamic" CssClass="text-alert" />
<p><asp:Button id="txtReg" runat="server" Text="修订" />
<asp:Button id="txtDel" runat="server" Text="删除" CausesValidation="false" /></p>
<asp:Label id="lblMsg" runat="server" CssClass="text-alert" />
</td><td valign=top width=160>
<a href="default.aspx">留言板</a><br><br>
<%= HisCatalog %>
</td></tr></table>
<uc:footer id="footer" runat="server" />
</form>
</body>
</html>
