<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.regword" %>
<%@ Register TagPrefix="uc" TagName="header" Src="Mod/header.ascx" %>
<%@ Register TagPrefix="uc" TagName="footer" Src="Mod/footer.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>登记词汇</title>
<link rel="stylesheet" href="css/style.css">
<script src="js/common.js"></script>
</head>
<body>
<form runat="server">
<uc:header id="header" runat="server" />
<asp:Label id="lblMsg" runat="server" />
<p>词汇：<asp:TextBox id="txtWordname" runat="server" MaxLength="100" />
<asp:RequiredFieldValidator id="rfdWordname" runat="server" ControlToValidate="txtWordname" ErrorMessage="请填写词汇" /></p>
<asp:RadioButtonList id="rltIndextype" runat="server" RepeatDirection="Horizontal">
<asp:ListItem Value="1" Selected="true">解词</asp:ListItem>
<asp:ListItem Value="2">汇总</asp:ListItem>
</asp:RadioButtonList>
<p><asp:Button id="txtReg" runat="server" Text="登记" /></p>
<uc:footer id="footer" runat="server" />
</form>
</body>
</html>
