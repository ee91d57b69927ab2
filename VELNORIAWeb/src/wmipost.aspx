<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.wmipost" %>
<%@ Register TagPrefix="uc" TagName="header" Src="Mod/header.ascx" %>
<%@ Register TagPrefix="uc" TagName="footer" Src="Mod/footer.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>猜猜看贴图</title>
<link rel="stylesheet" href="css/style.css">
<script src="js/common.js"></script>
</head>
<body>
<form runat="server" enctype="multipart/form-data">
<uc:header id="header" runat="server" />
<asp:Label id="lblMsg" runat="server" />
<p>照片文件(gif/jpg/png/bmp, 5M以内)：<input type="file" id="fileImage" runat="server" /></p>
<p><asp:Button id="btnSave" runat="server" Text="上传" /> <asp:Button id="btnback" runat="server" Text="返回" /></p>
<uc:footer id="footer" runat="server" />
</form>
</body>
</html>
