<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.regist" %>
<%@ Register TagPrefix="uc" TagName="header" Src="Mod/header.ascx" %>
<%@ Register TagPrefix="uc" TagName="footer" Src="Mod/footer.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>注册</title>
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
<tr><td>姓名</td><td><asp:TextBox id="txtUsername" runat="server" MaxLength="50" />
<asp:RequiredFieldValidator id="rfdUsername" runat="server" ControlToValidate="txtUsername" ErrorMessage="请填写姓名" />
<asp:TextBox id="txtNickName" runat="server" style="display:none" />
<asp:RequiredFieldValidator id="rfdNickname" runat="server" ControlToValidate="txtNickName" ErrorMessage="请填写昵称" Visible="false" /></td></tr>
<tr><td>密码</td><td><asp:TextBox id="txtPwd" runat="server" TextMode="Password" />
<asp:RequiredFieldValidator id="rfvPwd" runat="server" ControlToValidate="txtPwd" ErrorMessage="请填写密码" />
<asp:RegularExpressionValidator id="revPwd" runat="server" ControlToValidate="txtPwd" ValidationExpression="\S{6,20}" ErrorMessage="密码为6-20个字符" /></td></tr>
<tr><td>确认密码</td><td><asp:TextBox id="txtPwdConfirm" runat="server" TextMode="Password" />
<asp:RequiredFieldValidator id="rfvPwdconfirm" runat="server" ControlToValidate="txtPwdConfirm" ErrorMessage="请再次填写密码" />
<asp:CompareValidator id="cvPwd" runat="server" ControlToValidate="txtPwdConfirm" ControlToCompare="txtPwd" ErrorMessage="两次密码不一致" /></td></tr>
<tr><td>所在地</td><td><asp:TextBox id="txtLocation" runat="server" MaxLength="50" /></td></tr>
<tr><td>电话</td><td><asp:TextBox id="txtTel" runat="server" MaxLength="50" /></td></tr>
<tr><td>QQ/MSN</td><td><asp:TextBox id="txtImaccount" runat="server" MaxLength="50" /></td></tr>
<tr><td></td><td><asp:Button id="txtReg" runat="server" Text="注册" /></td></tr>
</table>
<uc:footer id="footer" runat="server" />
</form>
</body>
</html>
