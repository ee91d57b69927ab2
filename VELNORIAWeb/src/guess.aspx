<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.guess" %>
<%@ Register TagPrefix="uc" TagName="header" Src="Mod/header.ascx" %>
<%@ Register TagPrefix="uc" TagName="footer" Src="Mod/footer.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset=utf-8>
<title>猜猜看回应</title>
<link rel="stylesheet" href="css/style.css">
<script src="js/common.js"></script>
</head>
<body>
<form runat="server">
<uc:header id="header" runat="server" />
<p><asp:Label id="lblImage" runat="server" /><br><asp:Label id="lblInfo" runat="server" /></p>
<asp:DataList id="dlGuess" runat="server"><ItemTemplate>
<img class="img-member" src="<%# GetUserImageUrl(DataBinder.Eval(Container.DataItem,"userlogo")) %>">
<%# DataBinder.Eval(Container.DataItem,"username") %>&nbsp;<%# GetShortDT(DataBinder.Eval(Container.DataItem,"posttime")) %><br>
<%# GetDes(DataBinder.Eval(Container.DataItem,"pid"), DataBinder.Eval(Container.DataItem,"gid"), DataBinder.Eval(Container.DataItem,"content"), DataBinder.Eval(Container.DataItem,"postuid"), DataBinder.Eval(Container.DataItem,"posttime")) %>
</ItemTemplate></asp:DataList>
<asp:Label id="lblMsg" runat="server" />
<p>我猜：<br><asp:TextBox id="txtFeedBack" runat="server" TextMode="MultiLine" Rows="5" Columns="70" />
<asp:RequiredFieldValidator id="rfvFeedBack" runat="server" ControlToValidate="txtFeedBack" ErrorMessage="请填写内容" /></p>
<p><asp:Button id="btnFeedBack" runat="server" Text="提交" /></p>
<uc:footer id="footer" runat="server" />
</form>
</body>
</html>
