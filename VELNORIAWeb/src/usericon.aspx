<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.usericon" %>
<%@ Register TagPrefix="uc" TagName="header" Src="Mod/header.ascx" %>
<%@ Register TagPrefix="uc" TagName="footer" Src="Mod/footer.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>上传形象照</title>
<link rel="stylesheet" href="css/style.css">
<script src="js/common.js"></script>
</head>
<body>
<form runat="server" enctype="multipart/form-data">
<uc:header id="header" runat="server" />
<p><a href="editmybrief.aspx">个人资料</a> | 上传形象照 | <a href="updatepwd.aspx">修改密码</a></p>
<asp:Label id="lblMsg" runat="server" />
<p>图片格式 gif/jpg/png/bmp，不超过3M；宽度超过400像素的图片将被裁剪。</p>
<p><input id="fileImage" type="file" runat="server" /></p>
<p><asp:Button id="btnSave" runat="server" Text="上传" />
<asp:Button id="btnback" runat="server" Text="返回" CausesValidation="false" /></p>
<uc:footer id="footer" runat="server" />
</form>
</body>
</html>
