/*
 * Lets a logged-in person view and edit their vehicle details. OnInit fills the vehicle type list
 * from the form validation keys. OnLoad sets the year range on each request and, on the first load
 * for a person who has logged in before, fills the controls and switches to edit state.
 * SubmitClick HTML-encodes the entered values, saves them to the person and refreshes the
 * authentication's person info, ending in the saved or error state. The control properties must be
 * set before these events run.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using FenviTec.ParkAndPower.Common.Keys;
using FenviTec.Publisher.Data.DataEntities;
using FenviTec.Publisher.Data.DataManagers;
using FenviTec.Publisher.WebUI.Controllers;

namespace FenviTec.ParkAndPower.Common.Windows
{
    public class UcPersonVehicleWindow : UcPandPBase
    {
        private readonly EmPeople _personManager;
        private readonly Authentication _authentication;

        public DropDownList VehicleTypeDropDownList { get; set; }

        public TextBox VehicleMakeTextBox { get; set; }

        public TextBox VehicleModelTextBox { get; set; }

        public TextBox YearOfProductionTextBox { get; set; }

        public TextBox RegistrationNoTextBox { get; set; }

        public RangeValidator YearOfProductionRanVal { get; set; }

        public UcPersonVehicleWindow()
        {
            _authentication = new Authentication();
            _personManager = new EmPeople();
            FormValKeysType = typeof(FormValidationKeysPandP);
        }

        public override void OnInit(object sender, EventArgs e)
        {
            base.OnInit(sender, e);
            // Filled in OnInit, so the list already has its items when FillOutForm selects the
            // stored type during OnLoad.
            PopulateDropDownListFromFormVal(VehicleTypeDropDownList, FormValidationKeysPandP.VehicleType, DropDownFirstText, string.Empty);
        }

        public override void OnLoad(object sender, EventArgs e)
        {
            // Runs on every request, postbacks included, because the validator's range and message
            // are not kept in view state.
            SetYearOfProductionRange();
            // "blank" is set first and replaced by "edit" only on a first load for a returning
            // person; base.OnLoad then sees the final state.
            CurrentFormState = "blank";
            if (!UcPage.IsPostBack)
            {
                int userId = _authentication.GetPersonId();
                if (userId > 0)
                {
                    PeoplePerson person = _personManager.SelectPersonById(userId);
                    // A person whose login count is zero gets a blank form.
                    if (person.NoTimesLoggedIn > 0)
                    {
                        FillOutForm(userId);
                        CurrentFormState = "edit";
                    }
                }
            }
            base.OnLoad(sender, e);
        }

        public override void SubmitClick(object sender, EventArgs e)
        {
            CurrentFormState = "error";
            // An invalid page leaves the state at "error" and returns without calling
            // base.SubmitClick.
            if (!UcPage.IsValid) return;
            int userId = _authentication.GetPersonId();
            if (userId > 0)
            {
                PeoplePerson person = _personManager.SelectChildById(userId);
                if (person.ID > 0)
                {
                    person.VehicleType = HttpContext.Current.Server.HtmlEncode(VehicleTypeDropDownList.SelectedValue);
                    person.VehicleMake = HttpContext.Current.Server.HtmlEncode(VehicleMakeTextBox.Text);
                    person.VehicleModel = HttpContext.Current.Server.HtmlEncode(VehicleModelTextBox.Text);
                    string yearOfProduction = HttpContext.Current.Server.HtmlEncode(YearOfProductionTextBox.Text);
                    // An empty year keeps the stored year; otherwise the text is parsed as an
                    // integer.
                    if (!string.IsNullOrEmpty(yearOfProduction))
                    {
                        person.VehicleYearOfProduction = Convert.ToInt32(yearOfProduction);
                    }
                    person.VehicleRegistrationNo = HttpContext.Current.Server.HtmlEncode(RegistrationNoTextBox.Text);
                    // Update returns the id; zero or less means failure, with the reason in the
                    // manager's Message.
                    person.ID = _personManager.Update(person);
                    if(person.ID > 0)
                    {
                        // The id is replaced by UpdatePersonInfo's result, and the state becomes
                        // saved whatever that result is.
                        person.ID = _authentication.UpdatePersonInfo(person.ID);
                        CurrentFormState = "saved";
                    }
                    else
                    {
                        ErrorContent = _personManager.Message;
                        CurrentFormState = "error";
                    }
                    
                }
                else
                {
                    ErrorContent = _personManager.Message;
                    CurrentFormState = "error";
                }
            }
            base.SubmitClick(sender, e);
        }

        /// <summary>
        /// The maximum is the current year, so a vehicle dated next year is rejected. The error
        /// message, kept out of view state, is appended to the markup's on each call, and the
        /// minimum comes from the validator's markup.
        /// </summary>
        private void SetYearOfProductionRange()
        {
            YearOfProductionRanVal.EnableViewState = false;
            string maxValue = DateTime.Now.Year.ToString();
            YearOfProductionRanVal.MaximumValue = maxValue;
            YearOfProductionRanVal.ErrorMessage += YearOfProductionRanVal.MinimumValue + " and ";
            YearOfProductionRanVal.ErrorMessage += maxValue;
        }

        private void FillOutForm(int personId)
        {
            PeoplePerson person = _personManager.SelectChildById(personId);
            if (person != null)
            {
                // Setting a value that is not in the list would throw, so an unknown stored type
                // leaves the current selection as it is.
                if (VehicleTypeDropDownList.Items.FindByValue(person.VehicleType) != null)
                {
                    VehicleTypeDropDownList.SelectedValue = person.VehicleType;
                }
                VehicleMakeTextBox.Text = person.VehicleMake;
                VehicleModelTextBox.Text = person.VehicleModel;
                YearOfProductionTextBox.Text = person.VehicleYearOfProduction.ToString();
                RegistrationNoTextBox.Text = person.VehicleRegistrationNo;
                // A person with a login count of 1 sees "Next"; anyone with more logins sees
                // "Update".
                if(person.NoTimesLoggedIn > 1) SubmitButton.Text = "Update";
                else SubmitButton.Text = "Next";
            }
        }
    }
}
