<%@ Page Language="C#" AutoEventWireup="false" Inherits="Billing_PrintBill" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Print Bill</title>
</head>
<body>
    <form id="form1" runat="server">
        <span id="spTitle" runat="server"></span>
        <asp:HiddenField ID="hdoucode" runat="server" />
        <asp:HiddenField ID="hfbmcslno" runat="server" />
        <input type="submit" id="btPrint" runat="server" value="Print" />
    </form>
</body>
</html>
