<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.enable" %>
<%@ Register TagPrefix="uc" TagName="header" Src="Mod/header.ascx" %>
<%@ Register TagPrefix="uc" TagName="footer" Src="Mod/footer.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>登录</title>
<link rel="stylesheet" href="css/style.css">
<script src="js/common.js"></script>
</head>
<body>
<form runat="server">
<uc:header id="header" runat="server" />
<asp:Label id="lblMsg" runat="server" />
<table>
<tr><td>Email</td><td><asp:TextBox id="txtEmail" runat="server" MaxLength="100" />
<asp:RequiredFieldValidator id="rfvEmail" runat="server" ControlToValidate="txtEmail" ErrorMessage="请填写Email" />
<asp:RegularExpressionValidator id="revEmail" runat="server" ControlToValidate="txtEmail" ValidationExpression="\S+@\S+\.\S+" ErrorMessage="Email格式不正确" /></td></tr>
<tr><td>密码</td><td><asp:TextBox id="txtPwd" runat="server" TextMode="Password" /></td></tr>
<tr><td></td><td><asp:Button id="btnLogin" runat="server" Text="登录" /></td></tr>
</table>
<uc:footer id="footer" runat="server" />
</form>
</body>
</html>
