<%@ Page Language="C#" AutoEventWireup="true" Inherits="UploadFile.UploadImage" %>
