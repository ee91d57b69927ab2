<%@ Control Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.Mod.mod_header" %>
<%= headinfo %>
<asp:Label id="lbl1" runat="server" /><asp:Label id="lbl2" runat="server" /><asp:Label id="lbl3" runat="server" /><asp:Label id="lbl4" runat="server" /><asp:Label id="lbl5" runat="server" /><asp:Label id="lbl6" runat="server" /><asp:Label id="lbl7" runat="server" /><asp:Label id="lbl8" runat="server" />
