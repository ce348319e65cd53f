<%@ Page Language="C#" AutoEventWireup="true" Inherits="SiteManage_SiteOp" %>
