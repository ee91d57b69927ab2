<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.eventpage" %>
<%@ Register TagPrefix="uc" TagName="header" Src="Mod/header.ascx" %>
<%@ Register TagPrefix="uc" TagName="footer" Src="Mod/footer.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>消息</title>
<link rel="stylesheet" href="css/style.css">
<script src="js/common.js"></script>
</head>
<body>
<form runat="server">
<uc:header id="header" runat="server" />
<div align="center"><asp:Label id="lblMsg" runat="server" /></div>
<uc:footer id="footer" runat="server" />
</form>
</body>
</html>
