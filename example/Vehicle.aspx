<%@ Page Language="C#" %>
<%@ Import Namespace="FenviTec.ParkAndPower.Common.Windows" %>
<script runat="server">
    private readonly UcPersonVehicleWindow _window = new UcPersonVehicleWindow();

    protected void Page_Init(object sender, EventArgs e)
    {
        _window.UcPage = this;
        _window.SubmitButton = SubmitButton;
        _window.VehicleTypeDropDownList = VehicleTypeDropDownList;
        _window.VehicleMakeTextBox = VehicleMakeTextBox;
        _window.VehicleModelTextBox = VehicleModelTextBox;
        _window.YearOfProductionTextBox = YearOfProductionTextBox;
        _window.RegistrationNoTextBox = RegistrationNoTextBox;
        _window.YearOfProductionRanVal = YearOfProductionRanVal;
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
    <div>Type <asp:DropDownList ID="VehicleTypeDropDownList" runat="server" /></div>
    <div>Make <asp:TextBox ID="VehicleMakeTextBox" runat="server" /></div>
    <div>Model <asp:TextBox ID="VehicleModelTextBox" runat="server" /></div>
    <div>Year <asp:TextBox ID="YearOfProductionTextBox" runat="server" />
        <asp:RangeValidator ID="YearOfProductionRanVal" runat="server" ControlToValidate="YearOfProductionTextBox" Type="Integer" MinimumValue="1900" ErrorMessage="Year between " /></div>
    <div>Registration <asp:TextBox ID="RegistrationNoTextBox" runat="server" /></div>
    <asp:Button ID="SubmitButton" runat="server" Text="Save" OnClick="Submit" />
    <p>State: <%= _window.CurrentFormState %></p>
    <p>Error: <%= _window.ErrorContent %></p>
</form></body></html>
