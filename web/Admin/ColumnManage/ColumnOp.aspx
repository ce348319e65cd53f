<%@ Page Language="C#" AutoEventWireup="true" Inherits="ColumnOperate" %>
