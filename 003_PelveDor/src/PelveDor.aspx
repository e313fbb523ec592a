<%@ Page Language="C#" AutoEventWireup="true" Inherits="PelveDor.PelveDor" %>
