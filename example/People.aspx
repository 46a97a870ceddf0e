<%@ Page Language="C#" %>
<%@ Import Namespace="FenviTec.ParkAndPower.Common.Windows" %>
<script runat="server">
    private readonly UcGvPeopleEditWindowPandP _window = new UcGvPeopleEditWindowPandP();

    protected void Page_Init(object sender, EventArgs e)
    {
        _window.UcPage = this;
        _window.GvControl = GvControl;
        _window.ErrorContentLabel = ErrorContentLabel;
        _window.OnInit(sender, e);
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        _window.OnLoad(sender, e);
    }
</script>
<html><body><form runat="server">
    <asp:GridView ID="GvControl" runat="server" AutoGenerateColumns="false">
        <Columns>
            <asp:BoundField DataField="Name" HeaderText="Name" ReadOnly="true" />
            <asp:BoundField DataField="RFID" HeaderText="RFID" />
            <asp:CommandField ButtonType="Button" ShowEditButton="true" />
        </Columns>
    </asp:GridView>
    <asp:Label ID="ErrorContentLabel" runat="server" Visible="false" EnableViewState="false" />
</form></body></html>
