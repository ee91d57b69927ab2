<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.newbill" %>
<%@ Register TagPrefix="uc" TagName="header" Src="Mod/header.ascx" %>
<%@ Register TagPrefix="uc" TagName="footer" Src="Mod/footer.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>写动议</title>
<link rel="stylesheet" href="css/style.css">
<script src="js/common.js"></script>
</head>
<body>
<form runat="server">
<uc:header id="header" runat="server" />
<asp:Label id="lblMsg" runat="server" />
<p>动议内容：<br><asp:TextBox id="txtContent" runat="server" TextMode="MultiLine" Rows="8" Columns="70" />
<asp:RequiredFieldValidator id="rfvContent" runat="server" ControlToValidate="txtContent" ErrorMessage="请填写动议内容" /></p>
<p>我的投票：<asp:RadioButtonList id="rltMyvote" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow">
<asp:ListItem Value="0" Selected="True">同意</asp:ListItem><asp:ListItem Value="1">否决</asp:ListItem><asp:ListItem Value="2">保留意见</asp:ListItem>
</asp:RadioButtonList></p>
<p><asp:Button id="txtReg" runat="server" Text="发布动议" /></p>
<uc:footer id="footer" runat="server" />
</form>
</body>
</html>
