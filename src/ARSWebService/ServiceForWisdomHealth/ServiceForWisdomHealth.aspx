<%@ Page Language="C#" AutoEventWireup="true" Inherits="ARSWebService.ServiceForWisdomHealth.ServiceForWisdomHealth" %>
<!DOCTYPE html>
<html>
<head><title>ServiceForWisdomHealth</title></head>
<body>
    <form id="form1" runat="server">
    </form>
</body>
</html>
