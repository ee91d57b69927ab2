<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.vote" %>
<%@ Register TagPrefix="uc" TagName="header" Src="Mod/header.ascx" %>
<%@ Register TagPrefix="uc" TagName="footer" Src="Mod/footer.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>投票</title>
<link rel="stylesheet" href="css/style.css">
<script src="js/common.js"></script>
</head>
<body>
<form runat="server">
<uc:header id="header" runat="server" />
<asp:Label id="lblMsg" runat="server" />
<p><asp:Label id="lblBill" runat="server" /><br><asp:TextBox id="txtContent" runat="server" TextMode="MultiLine" Rows="6" Columns="70" />
<asp:RequiredFieldValidator id="rfvContent" runat="server" ControlToValidate="txtContent" ErrorMessage="请填写保留意见" /></p>
<p><asp:Button id="txtReg" runat="server" Text="提交" /></p>
<uc:footer id="footer" runat="server" />
</form>
</body>
</html>
