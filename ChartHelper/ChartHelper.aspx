<%@ Page Language="C#" AutoEventWireup="true" Inherits="ChartHelper.ChartHelper" %>
<html xmlns="http://www.w3.org/1999/xhtml">
<head><title>ChartHelper</title></head>
<body>
    <form id="form1" runat="server">
    </form>
</body>
</html>
