<%@ Page Language="C#" AutoEventWireup="true" ValidateRequest="false" Inherits="PelveDor.PelveDor" %>
