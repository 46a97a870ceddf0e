<%@ Page Language="C#" %>
<%@ Import Namespace="FenviTec.ParkAndPower.Common.Windows" %>
<script runat="server">
    private readonly UcNewPinWindow _window = new UcNewPinWindow();

    protected void Page_Init(object sender, EventArgs e)
    {
        _window.UcPage = this;
        _window.SubmitButton = SubmitButton;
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
    <asp:Button ID="SubmitButton" runat="server" Text="Send me a new PIN" OnClick="Submit" />
    <p>State: <%= _window.CurrentFormState %></p>
    <p>Error: <%= _window.ErrorContent %></p>
</form></body></html>
