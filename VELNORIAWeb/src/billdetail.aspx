<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.billdetail" %>
<%@ Register TagPrefix="uc" TagName="header" Src="Mod/header.ascx" %>
<%@ Register TagPrefix="uc" TagName="footer" Src="Mod/footer.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>动议详情</title>
<link rel="stylesheet" href="css/style.css">
<script src="js/common.js"></script>
</head>
<body>
<form runat="server">
<uc:header id="header" runat="server" />
<asp:Label id="lblMsg" runat="server" />
<p><asp:Label id="lblBill" runat="server" /></p>
<p><asp:Button id="btnReturn" runat="server" Text="返回表决" /></p>
<uc:footer id="footer" runat="server" />
</form>
</body>
</html>
