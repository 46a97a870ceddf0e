<%@ Page Language="C#" %>
<%@ Import Namespace="FenviTec.ParkAndPower.Common.Windows" %>
<script runat="server">
    private readonly UcDvPersonDetailEditWindowPandP _window = new UcDvPersonDetailEditWindowPandP();

    protected void Page_Init(object sender, EventArgs e)
    {
        _window.UcPage = this;
        _window.DvControl = DvControl;
        _window.ErrorContentLabel = ErrorContentLabel;
        _window.SelectedValue = int.Parse(Request.QueryString["id"] ?? "0");
        _window.OnInit(sender, e);
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        _window.OnLoad(sender, e);
    }
</script>
<html><body><form runat="server">
    <asp:DetailsView ID="DvControl" runat="server" AutoGenerateRows="false" DataKeyNames="ID" DefaultMode="Edit">
        <Fields>
            <asp:BoundField DataField="Name" HeaderText="Name" />
            <asp:BoundField DataField="Surname" HeaderText="Surname" />
            <asp:BoundField DataField="RFID" HeaderText="RFID" />
            <asp:CommandField ButtonType="Button" ShowEditButton="true" />
        </Fields>
    </asp:DetailsView>
    <asp:Label ID="ErrorContentLabel" runat="server" Visible="false" EnableViewState="false" />
</form></body></html>
