<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.editmybrief" %>
<%@ Register TagPrefix="uc" TagName="header" Src="Mod/header.ascx" %>
<%@ Register TagPrefix="uc" TagName="footer" Src="Mod/footer.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>个人设置</title>
<link rel="stylesheet" href="css/style.css">
<script src="js/common.js"></script>
</head>
<body>
<form runat="server">
<uc:header id="header" runat="server" />
<p>个人资料 | <a href="usericon.aspx">上传形象照</a> | <a href="updatepwd.aspx">修改密码</a></p>
<asp:Label id="lblMsg" runat="server" />
<table>
<tr><td rowspan="7" valign="top"><asp:Image id="imgAccount" runat="server" /></td>
<td>Email</td><td><asp:TextBox id="txtEmail" runat="server" MaxLength="100" />
<asp:RequiredFieldValidator id="rfvEmail" runat="server" ControlToValidate="txtEmail" ErrorMessage="请填写Email" />
<asp:RegularExpressionValidator id="revEmail" runat="server" ControlToValidate="txtEmail" ValidationExpression="\S+@\S+\.\S+" ErrorMessage="Email格式不正确" /></td></tr>
<tr><td>姓名</td><td><asp:TextBox id="txtUsername" runat="server" MaxLength="50" /></td></tr>
<tr><td>所在地</td><td><asp:TextBox id="txtLocation" runat="server" MaxLength="50" /></td></tr>
<tr><td>电话</td><td><asp:TextBox id="txtTel" runat="server" MaxLength="50" /></td></tr>
<tr><td>QQ/MSN</td><td><asp:TextBox id="txtImaccount" runat="server" MaxLength="50" /></td></tr>
<tr><td>个人简介</td><td><asp:TextBox id="txtIntroduction" runat="server" TextMode="MultiLine" Rows="8" Columns="50" /></td></tr>
<tr><td></td><td><asp:Button id="btnSave" runat="server" Text="保存" /></td></tr>
</table>
<uc:footer id="footer" runat="server" />
</form>
</body>
</html>
