/*
 * Grid editor for people that uses the park-and-power validation keys and blocks a row update when
 * RfidInUse reports the new RFID as taken.
 */
using FenviTec.Publisher.Data.DataManagers;
using FenviTec.Publisher.WebUI.Windows;
using System.Web;
using System.Web.UI.WebControls;
using FenviTec.ParkAndPower.Common.Keys;

namespace FenviTec.ParkAndPower.Common.Windows
{
    public class UcGvPeopleEditWindowPandP : UcGvPeopleEditWindow
    {
        private const string RfidKey = "RFID";
        public UcGvPeopleEditWindowPandP()
        {
            FormValKeysType = typeof (FormValidationKeysPandP);
        }

        protected override void GvControlRowUpdating(object sender, GridViewUpdateEventArgs e)
        {
            var personManager = new EmPeople();
            
            var newRfid = HttpContext.Current.Server.HtmlEncode(e.NewValues[RfidKey] as string);
            // The row ID comes from the grid keys under the manager's ID field name and must be an
            // int. When the RFID is free, the method returns without setting Cancel, so the update
            // goes ahead.
            if (!personManager.RfidInUse((int) e.Keys[Em.IdFieldName], newRfid))
            {
                return;
            }

            e.Cancel = true; 

            ErrorContentLabel.Text = personManager.Message;
            ErrorContentLabel.Visible = true;
        }
    }
}
