<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.editmyguess" %>
<%@ Register TagPrefix="uc" TagName="header" Src="Mod/header.ascx" %>
<%@ Register TagPrefix="uc" TagName="footer" Src="Mod/footer.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>修订猜测</title>
<link rel="stylesheet" href="css/style.css">
<script src="js/common.js"></script>
</head>
<body>
<form runat="server">
<uc:header id="header" runat="server" />
<asp:Label id="lblMsg" runat="server" />
<p>我的猜测：<br><asp:TextBox id="txtContent" runat="server" TextMode="MultiLine" Rows="5" Columns="70" />
<asp:RequiredFieldValidator id="rfvContent" runat="server" ControlToValidate="txtContent" ErrorMessage="请填写内容" /></p>
<p><asp:Button id="txtReg" runat="server" Text="修订" /> <asp:Button id="txtDel" runat="server" Text="删除" CausesValidation="false" /></p>
<uc:footer id="footer" runat="server" />
</form>
</body>
</html>
