<%@ Control Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.Mod.mod_footer" %>
<%= footinfo %>
