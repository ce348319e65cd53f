<%@ Page Language="C#" AutoEventWireup="true" Inherits="TemplateOperate" %>
