<%@ Page Language="C#" AutoEventWireup="true" Inherits="CubeHelper.CubeHelper" %>
<html xmlns="http://www.w3.org/1999/xhtml">
<head><title>CubeHelper</title></head>
<body>
    <form id="form1" runat="server">
    </form>
</body>
</html>
