/*
 * Drives the example site over HTTP as signed-in members to check the member windows: changing and
 * mailing a PIN, saving vehicle details, editing a member's card in the detail view and in the
 * grid, and showing a transaction header with its hourly rows. The ExampleSite fixture is shared
 * by the "Example site" collection, so each test uses a different member to keep its changes from
 * touching the others.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace FenviTec.ParkAndPower.Common.Tests
{
    /// <summary>
    /// The window jobs through the example site and its seed data, each on its own member.
    /// </summary>
    [Collection("Example site")]
    public class WindowJobsTests
    {
        private readonly ExampleSite _site;

        public WindowJobsTests(ExampleSite site)
        {
            _site = site;
        }

        /// <summary>
        /// Bob has signed in before but has no PIN yet, so no old PIN is asked the first time.
        /// </summary>
        [Fact]
        public void ChangePin_FirstWithoutTheOldPinThenWithIt()
        {
            _site.SignIn("0722");
            // The first sign-in above makes Bob a member who has signed in before; the page must
            // then offer no old-PIN field.
            Browser bob = _site.SignIn("0722");
            Assert.DoesNotContain("OldPinField", bob.Get("ChangePin.aspx"));
            Assert.Contains("State: saved", bob.Submit("PinField", "2468", "SubmitButton", "Save"));
            Assert.True(_site.Verifies("0722", "2468"));

            bob = _site.SignIn("0722");
            Assert.Contains("State: edit", bob.Get("ChangePin.aspx"));
            // Only the old PIN, with no new one, is refused, and a wrong old PIN gets its own
            // message.
            Assert.Contains("State: error", bob.Submit("OldPinField", "2468", "SubmitButton", "Save"));
            Assert.Contains("Error: The old PIN does not match.", bob.Submit("OldPinField", "1111", "PinField", "1357", "ConfirmPinField", "1357", "SubmitButton", "Save"));
            Assert.Contains("State: saved", bob.Submit("OldPinField", "2468", "PinField", "1357", "ConfirmPinField", "1357", "SubmitButton", "Save"));
            Assert.True(_site.Verifies("0722", "1357"));
        }

        [Fact]
        public void NewPin_MailsAPinThatVerifies()
        {
            Browser cy = _site.SignIn("0733");
            cy.Get("NewPin.aspx");

            Assert.Contains("State: saved", cy.Submit("SubmitButton", "Send me a new PIN"));

            // Single requires exactly one mail file in the site's Mail folder, so only this test
            // may send mail.
            string mail = File.ReadAllText(Directory.GetFiles(Path.Combine(_site.Folder, "Mail")).Single());
            // The four digits after "Your new PIN is:" must verify for Cy.
            Assert.True(_site.Verifies("0733", Regex.Match(mail, @"Your new PIN is: (\d{4})").Groups[1].Value));
        }

        [Fact]
        public void Vehicle_SavesTheDetailsShownNextTimeAndRefusesNextYear()
        {
            Browser ann = _site.SignIn("0711");
            Assert.Contains("<option value=\"Van\">", ann.Get("Vehicle.aspx"));
            string nextYear = (DateTime.Now.Year + 1).ToString();

            // A production year after the current one is refused; the saved values must then come
            // back as the shown defaults.
            Assert.Contains("State: error", ann.Submit("VehicleTypeDropDownList", "Van", "YearOfProductionTextBox", nextYear, "SubmitButton", "Next"));
            Assert.Contains("State: saved", ann.Submit("VehicleTypeDropDownList", "Van", "VehicleMakeTextBox", "Volt", "YearOfProductionTextBox", "2020", "SubmitButton", "Next"));

            string page = ann.Get("Vehicle.aspx");
            Assert.Contains("<option selected=\"selected\" value=\"Van\">", page);
            Assert.Contains("value=\"Volt\"", page);
            Assert.Contains("value=\"2020\"", page);
        }

        [Fact]
        public void PersonDetail_RefusesAnRfidInUseAndSavesAFreeOne()
        {
            Browser admin = _site.SignIn("0711");
            admin.Get("PersonDetail.aspx?id=4");

            // __EVENTTARGET names DvControl$ctl04 as the control that raised the postback, with
            // the new card number posted in DvControl$ctl03.
            Assert.Contains("Another member holds this card.", admin.Submit("DvControl$ctl03", "A1", "__EVENTTARGET", "DvControl$ctl04"));
            // After a save the view shows the card as a plain cell, and reloading shows it in the
            // field.
            Assert.Contains("<td>D9</td>", admin.Submit("DvControl$ctl03", "D9", "__EVENTTARGET", "DvControl$ctl04"));
            Assert.Contains("value=\"D9\"", admin.Get("PersonDetail.aspx?id=4"));
        }

        [Fact]
        public void People_RefusesAnRfidInUseAndSavesAFreeOne()
        {
            Browser admin = _site.SignIn("0711");
            admin.Get("People.aspx");
            // The GridView event argument Edit$4 puts row 4 into edit mode, whose fields are
            // posted as GvControl$ctl06 below.
            admin.Submit("__EVENTTARGET", "GvControl", "__EVENTARGUMENT", "Edit$4");

            Assert.Contains("Another member holds this card.", admin.Submit("GvControl$ctl06$ctl00", "C3", "__EVENTTARGET", "GvControl$ctl06$ctl01"));
            admin.Submit("GvControl$ctl06$ctl00", "E7", "__EVENTTARGET", "GvControl$ctl06$ctl01");
            Assert.Contains("<td>Ed</td><td>E7</td>", admin.Get("People.aspx"));
        }

        [Fact]
        public void TransactionHeader_ShowsTheTotalsAndTheRowsGroupedByHour()
        {
            // The charge point posts without signing in.
            Browser chargePoint = new Browser(_site.Address);
            foreach (string end in new[] { "2026-12-01T09:45:00", "2026-12-01T09:55:00" })
            {
                // Both posts start at 08:15; the first ends 09:45 with 15 units and the second,
                // ending 09:55, resends 20.
                chargePoint.Post("ChargePoint.asmx/InsertTransaction", "rfidNo", "A1", "startDateTime", "2026-12-01T08:15:00", "endDateTime", end, "totalUnits", end.EndsWith("45:00") ? "15" : "20", "unit", "kWh", "chargePointId", "CP1", "reasonCode", "0", "reason", "");
            }

            string page = _site.SignIn("0711").Get("TransactionHeader.aspx?id=1");

            Assert.Contains("<td>TotalUnits</td><td>20</td>", page);
            Assert.Contains("<td>TotalAmount</td><td>6.00", page);
            // The value after each kWh cell is one per hour, 7.5 units then 12.5, and the two add
            // up to the 6.00 total.
            Assert.Equal(new[] { "2.25", "3.75" }, Regex.Matches(page, @"<td>kWh</td><td>(\d+\.\d\d)").Cast<Match>().Select(m => m.Groups[1].Value));
        }
    }
}
