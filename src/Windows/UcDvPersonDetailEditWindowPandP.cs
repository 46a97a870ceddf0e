/*
 * Person detail editor that uses the park-and-power validation keys and refuses an update when
 * RfidInUse reports the new RFID as in use for the selected record.
 */
using FenviTec.Publisher.Data.DataManagers;
using FenviTec.Publisher.WebUI.Windows;
using System.Web;
using System.Web.UI.WebControls;
using FenviTec.ParkAndPower.Common.Keys;

namespace FenviTec.ParkAndPower.Common.Windows
{
    public class UcDvPersonDetailEditWindowPandP : UcDvPersonDetailWindow
    {
        private const string RfidKey = "RFID";
        public UcDvPersonDetailEditWindowPandP()
        {
            FormValKeysType = typeof (FormValidationKeysPandP);
        }

        protected override void DvControlItemUpdating(object sender, DetailsViewUpdateEventArgs e)
        {
            var personManager = new EmPeople();
            // The new value is read under the RFID key and HTML-encoded before the check.
            var newRfid = HttpContext.Current.Server.HtmlEncode(e.NewValues[RfidKey] as string);

            if (personManager.RfidInUse(SelectedValue, newRfid))
            {
                // Cancelling stops the save, but the base handler is still called afterwards with
                // the cancel flag set.
                e.Cancel = true;

                ErrorContentLabel.Text = personManager.Message;
                ErrorContentLabel.Visible = true;
            }

            base.DvControlItemUpdating(sender, e);
        }
    }
}
