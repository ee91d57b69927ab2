<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.billadm" %>
<%@ Register TagPrefix="uc" TagName="header" Src="Mod/header.ascx" %>
<%@ Register TagPrefix="uc" TagName="footer" Src="Mod/footer.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>结议</title>
<link rel="stylesheet" href="css/style.css">
<script src="js/common.js"></script>
</head>
<body>
<form runat="server">
<uc:header id="header" runat="server" />
<asp:Label id="lblMsg" runat="server" />
<p>结议：<asp:RadioButtonList id="rltBillclose" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow">
<asp:ListItem Value="0" Selected="True">暂不结议</asp:ListItem><asp:ListItem Value="1">通过</asp:ListItem><asp:ListItem Value="2">未通过</asp:ListItem>
</asp:RadioButtonList></p>
<p><asp:Button id="btnOk" runat="server" Text="确定" /> <asp:Button id="btnCancel" runat="server" Text="取消" /></p>
<uc:footer id="footer" runat="server" />
</form>
</body>
</html>
