<%@ Page Language="C#" %>
<%@ Import Namespace="FenviTec.ParkAndPower.Common.Windows" %>
<script runat="server">
    private readonly UcChangePinWindow _window = new UcChangePinWindow();

    protected void Page_Init(object sender, EventArgs e)
    {
        _window.UcPage = this;
        _window.SubmitButton = SubmitButton;
        _window.OldPinRow = OldPinRow;
        _window.OldPinField = OldPinField;
        _window.OldPinReqVal = OldPinReqVal;
        _window.PinField = PinField;
        _window.ConfirmPinRow = ConfirmPinRow;
        _window.ConfirmPinField = ConfirmPinField;
        _window.ConfirmPinComVal = ConfirmPinComVal;
        _window.OnInit(sender, e);
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        _window.OnLoad(sender, e);
    }

    protected void Submit(object sender, EventArgs e)
    {
        _window.SubmitClick(sender, e);
    }
</script>
<html><body><form runat="server">
    <div id="OldPinRow" runat="server">Old PIN <asp:TextBox ID="OldPinField" runat="server" />
        <asp:RequiredFieldValidator ID="OldPinReqVal" runat="server" ControlToValidate="OldPinField" Text="Required" /></div>
    <div>New PIN <asp:TextBox ID="PinField" runat="server" />
        <asp:RequiredFieldValidator ID="PinReqVal" runat="server" ControlToValidate="PinField" Text="Required" /></div>
    <div id="ConfirmPinRow" runat="server">Confirm PIN <asp:TextBox ID="ConfirmPinField" runat="server" />
        <asp:CompareValidator ID="ConfirmPinComVal" runat="server" ControlToValidate="ConfirmPinField" ControlToCompare="PinField" Text="Differs" /></div>
    <asp:Button ID="SubmitButton" runat="server" Text="Save" OnClick="Submit" />
    <p>State: <%= _window.CurrentFormState %></p>
    <p>Error: <%= _window.ErrorContent %></p>
</form></body></html>
