<%@ Page Language="C#" AutoEventWireup="false" Inherits="VELNORIA.Web.delmsg" %>
<!DOCTYPE html>
<html><head><meta charset=utf-8><title>删除</title></head><body></body></html>
