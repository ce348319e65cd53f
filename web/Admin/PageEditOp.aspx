<%@ Page Language="C#" AutoEventWireup="true" Inherits="PageEditOp" %>
