<%@ Page Language="C#" AutoEventWireup="true" Inherits="ColumnManage_FieldOperate" %>
