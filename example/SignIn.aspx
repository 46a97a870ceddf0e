<%@ Page Language="C#" %>
<%@ Import Namespace="FenviTec.Publisher.Data.DataEntities" %>
<%@ Import Namespace="FenviTec.Publisher.Data.DataManagers" %>
<script runat="server">
    // A plain stand-in for the site's sign-in: a member signs in by mobile number, and each
    // sign-in is counted in NoTimesLoggedIn.
    protected void SignIn(object sender, EventArgs e)
    {
        EmPeople personManager = new EmPeople();
        PeoplePerson person = personManager.SelectPersonByMobileNo(MobileNoField.Text);
        if (person == null)
        {
            ErrorLabel.Text = "No member has this mobile number.";
            return;
        }
        person.NoTimesLoggedIn++;
        personManager.Update(person);
        FormsAuthentication.SetAuthCookie(person.ID.ToString(), false);
        Response.Redirect(Request.QueryString["ReturnUrl"] ?? "Vehicle.aspx");
    }
</script>
<html><body><form runat="server">
    Mobile number <asp:TextBox ID="MobileNoField" runat="server" />
    <asp:Button ID="SignInButton" runat="server" Text="Sign in" OnClick="SignIn" />
    <asp:Label ID="ErrorLabel" runat="server" />
</form></body></html>
