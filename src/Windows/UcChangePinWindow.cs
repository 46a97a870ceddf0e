/*
 * Lets the signed-in person set or change their PIN. On load, a person with a stored PIN gets the
 * edit state with old-PIN and confirm rows. A person without one gets those rows and their
 * validators switched off. On submit the person is reloaded, the manager's check-old or plain set
 * method is called to match, and the result is recorded as saved or as the manager's message.
 */
using System;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using FenviTec.Publisher.Data.DataEntities;
using FenviTec.Publisher.Data.DataManagers;
using FenviTec.Publisher.WebUI.Controllers;

namespace FenviTec.ParkAndPower.Common.Windows
{
    public class UcChangePinWindow: UcPandPBase
    {
        // External bindings
        public HtmlGenericControl OldPinRow { get; set; }
        public TextBox OldPinField { get; set; }
        public RequiredFieldValidator OldPinReqVal { get; set; }
        public TextBox PinField { get; set; }
        public HtmlGenericControl ConfirmPinRow { get; set; }
        public TextBox ConfirmPinField { get; set; }
        public CompareValidator ConfirmPinComVal { get; set; }

        // Business Layer call
        private readonly EmPeople _personManager;
        private readonly Authentication _authentication;
        /// <summary>
        /// Set in OnLoad only when a person ID is found. SubmitClick reloads the person instead of
        /// using this.
        /// </summary>
        private PeoplePerson _person;

        public UcChangePinWindow()
        {
            _authentication = new Authentication();
            _personManager = new EmPeople();
        }


        public override void OnLoad(object sender, EventArgs e)
        {
            // Stays blank when GetPersonId returns zero or less.
            CurrentFormState = "blank";

            var personId = _authentication.GetPersonId();

            if (personId > 0)
            {
                _person = _personManager.SelectChildById(personId);

                if (!string.IsNullOrEmpty(_person.PIN))
                {
                    CurrentFormState = "edit";
                }
                else
                {
                    // No old PIN NO to eneter, must be first time changing PIN after initial PIN
                    OldPinRow.Visible = false;
                    ConfirmPinRow.Visible = false;
                    // Disabling the validators along with hiding the rows stops the hidden, empty
                    // fields from failing page validation on submit.
                    OldPinReqVal.Enabled = false;
                    ConfirmPinComVal.Enabled = false;
                }
            }

            base.OnLoad(sender, e);
        }


        public override void SubmitClick(object sender, EventArgs e)
        {
            // Starts as error so that any path that does not reach saved, including an invalid
            // page or a missing person, reports failure.
            CurrentFormState = "error";

            if (UcPage.IsValid)
            {
                var personId = _authentication.GetPersonId();
                var person = _personManager.SelectChildById(personId);

                if (person != null && person.ID > 0)
                {
                    // Both PIN texts are HTML-encoded first, so the manager receives the encoded
                    // form.
                    var sanitisedOldPinField = HttpContext.Current.Server.HtmlEncode(OldPinField.Text);
                    var sanitisedPinField = HttpContext.Current.Server.HtmlEncode(PinField.Text);

                    // The branch follows the stored PIN, not the form: a person who already has a
                    // PIN must supply the old one, which SetPinCheckOld checks.
                    if (!string.IsNullOrEmpty(person.PIN))
                    {
                        if (!string.IsNullOrEmpty(sanitisedOldPinField) && !string.IsNullOrEmpty(sanitisedPinField) &&
                            _personManager.SetPinCheckOld(sanitisedOldPinField, sanitisedPinField))
                        {
                            CurrentFormState = "saved";
                        }
                        else
                        {
                            ErrorContent = _personManager.Message;
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(sanitisedPinField) && _personManager.SetPin(sanitisedPinField))
                        {
                            CurrentFormState = "saved";
                        }
                        else
                        {
                            ErrorContent = _personManager.Message;
                        }

                    }
                }

            }

            // Runs after the state and error text are set, so the base handler sees this outcome.
            base.SubmitClick(sender, e);
        }  
    }
}
