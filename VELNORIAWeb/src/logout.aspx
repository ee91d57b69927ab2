<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.logout" %>
