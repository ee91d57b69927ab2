<%@ Application Language="C#" Inherits="VELNORIA.Web.Global" %>
