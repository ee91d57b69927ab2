<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.editsong" %>
<%@ Register TagPrefix="uc" TagName="header" Src="Mod/header.ascx" %>
<%@ Register TagPrefix="uc" TagName="footer" Src="Mod/footer.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>优化曲目</title>
<link rel="stylesheet" href="css/style.css">
<script src="js/common.js"></script>
</head>
<body>
<form runat="server">
<uc:header id="header" runat="server" />
<asp:Label id="lblMsg" runat="server" />
<table>
<tr><td>歌名</td><td><asp:TextBox id="txtSongname" runat="server" MaxLength="100" />
<asp:RequiredFieldValidator id="rfdSongname" runat="server" ControlToValidate="txtSongname" ErrorMessage="请填写歌名" /></td></tr>
<tr><td>演唱</td><td><asp:TextBox id="txtSinger" runat="server" MaxLength="100" />
<asp:RequiredFieldValidator id="rfdSinger" runat="server" ControlToValidate="txtSinger" ErrorMessage="请填写歌星" /></td></tr>
<tr><td>MP3地址</td><td><asp:TextBox id="txtUrl" runat="server" MaxLength="500" Columns="50" />
<asp:RequiredFieldValidator id="rfdUrl" runat="server" ControlToValidate="txtUrl" ErrorMessage="请填写地址" />
<asp:RegularExpressionValidator id="revUrl" runat="server" ControlToValidate="txtUrl" ValidationExpression="https?://\S+" ErrorMessage="地址应以 http:// 开头" /></td></tr>
<tr><td>歌词</td><td><asp:TextBox id="txtLyric" runat="server" TextMode="MultiLine" Rows="10" Columns="50" /></td></tr>
<tr><td></td><td><asp:Button id="txtReg" runat="server" Text="保存" /></td></tr>
</table>
<uc:footer id="footer" runat="server" />
</form>
</body>
</html>
