<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.login" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>门禁</title>
<link rel="stylesheet" href="css/style.css">
<script src="js/common.js"></script>
</head>
<body>
<form runat="server">
<h3>门禁</h3>
<p><asp:Label id="lblMsg" runat="server" /></p>
<p><asp:Label id="lblLoginquestion" runat="server" /></p>
<p><asp:TextBox id="txtAnswer" runat="server" />
<asp:Button id="btnGo" runat="server" Text="进入" /></p>
<p class="text-dark"><asp:Label id="lblLogincomment" runat="server" /></p>
</form>
</body>
</html>
