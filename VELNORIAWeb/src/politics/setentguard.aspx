<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.politics.renewentguard" %>
<%@ Register TagPrefix="uc" TagName="header" Src="../Mod/header.ascx" %>
<%@ Register TagPrefix="uc" TagName="footer" Src="../Mod/footer.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>门禁设置</title>
<link rel="stylesheet" href="../css/style.css">
<script src="../js/common.js"></script>
</head>
<body>
<form runat="server">
<uc:header id="header" runat="server" />
<p><a href="election.aspx">版主选举</a>&nbsp;|&nbsp;<a href="useradm.aspx">成员管理</a>&nbsp;|&nbsp;<a href="admrecords.aspx">站务知情</a><%= entguardsetlink %></p>
<asp:Label id="lblMsg" runat="server" />
<table>
<tr><td>门禁问题</td><td><asp:TextBox id="txtQuestion" runat="server" Columns="50" MaxLength="500" />
<asp:RequiredFieldValidator id="rfdQuestion" runat="server" ControlToValidate="txtQuestion" ErrorMessage="请填写问题" /></td></tr>
<tr><td>答案1</td><td><asp:TextBox id="txtAnswer1" runat="server" MaxLength="100" />
<asp:RequiredFieldValidator id="rfvAnswer1" runat="server" ControlToValidate="txtAnswer1" ErrorMessage="至少填写一个答案" />
<asp:RegularExpressionValidator id="revAnswer1" runat="server" ControlToValidate="txtAnswer1" ValidationExpression=".{1,100}" ErrorMessage="答案不超过100字" /></td></tr>
<tr><td>答案2</td><td><asp:TextBox id="txtAnswer2" runat="server" MaxLength="100" />
<asp:RegularExpressionValidator id="revAnswer2" runat="server" ControlToValidate="txtAnswer2" ValidationExpression=".{1,100}" ErrorMessage="答案不超过100字" /></td></tr>
<tr><td>答案3</td><td><asp:TextBox id="txtAnswer3" runat="server" MaxLength="100" />
<asp:RegularExpressionValidator id="revAnswer3" runat="server" ControlToValidate="txtAnswer3" ValidationExpression=".{1,100}" ErrorMessage="答案不超过100字" /></td></tr>
<tr><td>答案4</td><td><asp:TextBox id="txtAnswer4" runat="server" MaxLength="100" />
<asp:RegularExpressionValidator id="revAnswer4" runat="server" ControlToValidate="txtAnswer4" ValidationExpression=".{1,100}" ErrorMessage="答案不超过100字" /></td></tr>
<tr><td>答案5</td><td><asp:TextBox id="txtAnswer5" runat="server" MaxLength="100" />
<asp:RegularExpressionValidator id="revAnswer5" runat="server" ControlToValidate="txtAnswer5" ValidationExpression=".{1,100}" ErrorMessage="答案不超过100字" /></td></tr>
<tr><td>提示</td><td><asp:TextBox id="txtComment" runat="server" Columns="50" MaxLength="1000" />
<asp:RequiredFieldValidator id="revComment" runat="server" ControlToValidate="txtComment" ErrorMessage="请填写提示" />
<asp:TextBox id="Textbox1" runat="server" Visible="false" /><asp:RequiredFieldValidator id="Requiredfieldvalidator1" runat="server" ControlToValidate="Textbox1" Visible="false" /></td></tr>
<tr><td></td><td><asp:Button id="txtReg" runat="server" Text="保存" /></td></tr>
</table>
<uc:footer id="footer" runat="server" />
</form>
</body>
</html>
