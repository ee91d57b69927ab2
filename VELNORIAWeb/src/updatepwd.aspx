<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.updatepwd" %>
<%@ Register TagPrefix="uc" TagName="header" Src="Mod/header.ascx" %>
<%@ Register TagPrefix="uc" TagName="footer" Src="Mod/footer.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>修改密码</title>
<link rel="stylesheet" href="css/style.css">
<script src="js/common.js"></script>
</head>
<body>
<form runat="server">
<uc:header id="header" runat="server" />
<p><a href="editmybrief.aspx">个人资料</a> | <a href="usericon.aspx">上传形象照</a> | 修改密码</p>
<asp:Label id="lblMsg" runat="server" />
<table>
<tr><td>原密码</td><td><asp:TextBox id="txtOldPwd" runat="server" TextMode="Password" />
<asp:RequiredFieldValidator id="rfvOldPwd" runat="server" ControlToValidate="txtOldPwd" ErrorMessage="请填写原密码" /></td></tr>
<tr><td>新密码</td><td><asp:TextBox id="txtPwd" runat="server" TextMode="Password" />
<asp:RequiredFieldValidator id="rfvPwd" runat="server" ControlToValidate="txtPwd" ErrorMessage="请填写新密码" />
<asp:RegularExpressionValidator id="revPwd" runat="server" ControlToValidate="txtPwd" ValidationExpression="\S{6,20}" ErrorMessage="密码为6-20个字符" /></td></tr>
<tr><td>确认新密码</td><td><asp:TextBox id="txtPwdConfirm" runat="server" TextMode="Password" />
<asp:RequiredFieldValidator id="rfvPwdconfirm" runat="server" ControlToValidate="txtPwdConfirm" ErrorMessage="请再次填写新密码" />
<asp:CompareValidator id="cvPwd" runat="server" ControlToValidate="txtPwdConfirm" ControlToCompare="txtPwd" ErrorMessage="两次密码不一致" /></td></tr>
<tr><td></td><td><asp:Button id="txtReg" runat="server" Text="修改" /></td></tr>
</table>
<uc:footer id="footer" runat="server" />
</form>
</body>
</html>
