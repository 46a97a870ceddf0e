<%@ Page Language="C#" %>
<%@ Import Namespace="FenviTec.ParkAndPower.Common.Windows" %>
<script runat="server">
    private readonly UcDvTransactionHeaderDetailWindowPandP _window = new UcDvTransactionHeaderDetailWindowPandP();

    protected void Page_Init(object sender, EventArgs e)
    {
        _window.UcPage = this;
        _window.DvControl = DvControl;
        _window.GvControl = GvControl;
        _window.SelectedValue = int.Parse(Request.QueryString["id"] ?? "0");
        _window.OnInit(sender, e);
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        _window.OnLoad(sender, e);
    }
</script>
<html><body><form runat="server">
    <asp:DetailsView ID="DvControl" runat="server" />
    <asp:GridView ID="GvControl" runat="server" />
</form></body></html>
