<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.alert" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>提示</title>
<link rel="stylesheet" href="css/style.css">
</head>
<body>
<div align="center"><asp:Label id="lblMsg" runat="server" /></div>
</body>
</html>
