<%@ Page Language="C#" AutoEventWireup="true" Inherits="File_Operate" %>
