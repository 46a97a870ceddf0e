/*
 * Runs the charge-point data jobs in-process against files in an App_Data folder that each test
 * wipes and reseeds: member verification, storing charge sessions as hourly priced rows with a
 * header, finding one session's rows, and grouping rows by clock hour on both the XML and the SQL
 * data path. Every test builds its own AuthenticationPandP or EmTransactionsPandP and then reads
 * the stored results back through the data managers. Tests run one at a time because they share
 * the data folder, the TZ environment variable and the process's configuration.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using FenviTec.ParkAndPower.Common.Controllers;
using FenviTec.ParkAndPower.Common.DataManagers;
using FenviTec.Publisher.Data.DataEntities;
using FenviTec.Publisher.Data.DataManagers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenviTec.ParkAndPower.Common.Tests
{
    /// <summary>
    /// The charge-point jobs, in-process on the App_Data folder under the test's base folder.
    /// </summary>
    public class DataJobsTests
    {
        /// <summary>
        /// Shared start of the test sessions, a quarter past the hour, so a session of 1.5 hours
        /// covers part of two priced hours.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2026, 12, 1, 10, 15, 0);
        private readonly int _annId;

        /// <summary>
        /// Each test starts on its own data: two members with PIN 1234 (Ann active, Bob not), the
        /// user messages, charge point CP1 and prices for the hours 10 and 11 only.
        /// </summary>
        public DataJobsTests()
        {
            // xUnit builds a new instance for each test, so deleting every file here gives each
            // test empty data before seeding.
            string dataFolder = Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data")).FullName;
            foreach (string file in Directory.GetFiles(dataFolder))
            {
                File.Delete(file);
            }
            // Only Ann's ID is kept, because the transaction queries filter on it.
            _annId = AddPerson(new PeoplePerson { Name = "Ann", Surname = "Lee", RFID = "A1", MobileNo = "0711", Active = true });
            AddPerson(new PeoplePerson { Name = "Bob", Surname = "Day", RFID = "B2", MobileNo = "0722" });
            foreach (string key in new[] { "RFIDNoMatch", "MobileNoNoMatch", "PINNoMatch", "AccountInactive" })
            {
                new EmUserMessages().Insert(new UserMessagesUserMessage { MessageKey = key, MessageText = key + " text" });
            }
            int locationId = new EmLocations().Insert(new LocationsLocation { LocationName = "Car park" });
            new EmVendPoints().Insert(new VendPointsVendPoint { RefCode = "CP1", LocationID = locationId });
            for (int hour = 10; hour <= 11; hour++)
            {
                // SellPrice is hour / 20, so code "10" costs 0.5 and "11" costs 0.55; there is no
                // product for any other hour.
                new EmProducts().Insert(new ProductsProduct { ProductCode = hour.ToString("00"), LocationID = locationId, SellPrice = hour / 20m });
            }
        }

        [Fact]
        public void VerifyUserRfid_AcceptsActiveMemberAndStoresEveryAttempt()
        {
            AuthenticationPandP authentication = new AuthenticationPandP();

            VerifyUserResponsesVerifyUserResponse valid = authentication.VerifyUserRfid("A1", "1234");

            Assert.True(valid.ValidUser);
            Assert.Equal("Ann Lee", valid.Message);
            Assert.Equal("A1", valid.RFID);
            Assert.Equal("0711", valid.MobileNo);
            // A valid attempt is itself stored as a response, so exactly one row with
            // ValidUser=True must exist afterwards.
            Assert.Single(new EmBase<VerifyUserResponses, VerifyUserResponsesVerifyUserResponse>().SelectChildrenByFilterExpressions("ValidUser=True").Items);
        }

        [Fact]
        public void VerifyUser_RefusesUnknownCardWrongPinAndInactiveMemberWithTheStoredMessage()
        {
            AuthenticationPandP authentication = new AuthenticationPandP();

            VerifyUserResponsesVerifyUserResponse[] refused =
            {
                authentication.VerifyUserRfid("Z9", "1234"),
                authentication.VerifyUserMobileNo("0799", "1234"),
                authentication.VerifyUserRfid("A1", "9999"),
                authentication.VerifyUserRfid("B2", "1234")
            };

            // Each failure reason maps to the seeded message of the same key: unknown card,
            // unknown mobile number, wrong PIN, and Bob, who is not active.
            Assert.Equal(new[] { "RFIDNoMatch text", "MobileNoNoMatch text", "PINNoMatch text", "AccountInactive text" }, refused.Select(r => r.Message));
            Assert.All(refused, r => Assert.False(r.ValidUser));
            Assert.All(refused, r => Assert.Equal("0", r.MobileNo));
            // All four refusals are stored, as the single success is in the test above.
            Assert.Equal(4, new EmBase<VerifyUserResponses, VerifyUserResponsesVerifyUserResponse>().SelectChildrenByFilterExpressions("ValidUser=False").Items.Count);
        }

        [Fact]
        public void VerifyUserMobileNo_AcceptsActiveMember()
        {
            AddPerson(new PeoplePerson { Title = "Mr", Name = "Cy", Surname = "Ng", RFID = "C3", MobileNo = "0733", Active = true });

            VerifyUserResponsesVerifyUserResponse valid = new AuthenticationPandP().VerifyUserMobileNo("0733", "1234");

            Assert.True(valid.ValidUser);
            // With a Title set the message starts with it, unlike "Ann Lee".
            Assert.Equal("Mr Cy Ng", valid.Message);
            Assert.Equal("C3", valid.RFID);
        }

        /// <summary>
        /// 15 units from 10:15 to 11:45, resent as 20 units to 12:15: the extra 5 units are spread
        /// from 11:45, and hour 12, which has no price, gets no row. A resend with the same end and
        /// a session of zero units are stored too.
        /// </summary>
        [Fact]
        public void InsertTransaction_PricesEachClockHourAndAResendAddsOnlyTheExtraUnits()
        {
            EmTransactionsPandP transactions = new EmTransactionsPandP();

            // Hour 10 holds 45 of the 90 minutes and hour 11 the other 45, so 15 units split as
            // 7.5 and 7.5.
            Assert.True(transactions.InsertTransaction("A1", Start, Start.AddHours(1.5), 15, "kWh", "CP1", 0, null));
            // The resend adds 5 units over 11:45 to 12:15; half, 2.5, falls in hour 11 and the
            // half in hour 12 has no price.
            Assert.True(transactions.InsertTransaction("A1", Start, Start.AddHours(2), 20, "kWh", "CP1", 1, "Stopped"));
            Assert.True(transactions.InsertTransaction("A1", Start, Start.AddHours(2), 20, "kWh", "CP1", 1, "Stopped"));
            Assert.True(transactions.InsertTransaction("B2", Start.AddDays(1), Start.AddDays(1).AddHours(1), 0, "kWh", "CP1", 0, null));

            // Read after all four calls, the message names a missing product.
            Assert.Equal("Product not found.", transactions.Message);
            TransactionsTransaction[] rows = new EmTransactions().Select(null, null, "PersonID=" + _annId);
            Assert.Equal(new[] { 7.5m, 7.5m, 2.5m }, rows.Select(r => r.Units));
            Assert.Equal(new[] { "10", "11", "11" }, rows.Select(r => r.ProductCode));
            TransactionHeadersTransactionHeader header = new EmTransactionHeaders().SelectChildById(1);
            Assert.Equal(20m, header.TotalUnits);
            // Hour 11 holds 7.5 + 2.5 = 10 units, so the total is 3.75 + 5.5 = 9.25, while
            // TotalUnits is the 20 sent.
            Assert.Equal(7.5m * 0.5m + 10m * 0.55m, header.TotalAmount);
            // 9.25 / 20 gives an average of 0.4625 per unit, compared after rounding to 8 places.
            Assert.Equal(Math.Round(header.TotalAmount / 20m, 8), header.AvgPricePerUnit);
            Assert.Equal(Start.AddHours(2), header.EndDateTime);
            Assert.Equal("Stopped", header.Message);
        }

        [Fact]
        public void InsertTransaction_RefusesUnknownRfidUnknownChargePointAndEndNotAfterStart()
        {
            EmTransactionsPandP transactions = new EmTransactionsPandP();

            Assert.False(transactions.InsertTransaction("Z9", Start, Start.AddHours(1), 10, "kWh", "CP1", 0, null));
            Assert.Equal("RFID not found.", transactions.Message);
            Assert.False(transactions.InsertTransaction("A1", Start, Start.AddHours(1), 10, "kWh", "CP9", 0, null));
            Assert.Equal("ChargePointID not found.", transactions.Message);
            Assert.False(transactions.InsertTransaction("A1", Start, Start, 10, "kWh", "CP1", 0, null));
            Assert.Equal("Start time must be earlier than end time by more than a second.", transactions.Message);
            // None of the three refused calls may leave a header behind.
            Assert.Empty(new EmTransactionHeaders().Select(null, null, null));
        }

        /// <summary>
        /// Also in summer where the clock keeps daylight saving time.
        /// </summary>
        [Fact]
        public void SelectTransByPersonRfidVendPointStart_FindsTheRowsOfOneSession()
        {
            EmTransactionsPandP transactions = new EmTransactionsPandP();
            transactions.InsertTransaction("A1", Start, Start.AddHours(1), 10, "kWh", "CP1", 0, null);
            transactions.InsertTransaction("A1", Start.AddHours(1), Start.AddHours(1.5), 5, "kWh", "CP1", 0, null);
            string timeZone = Environment.GetEnvironmentVariable("TZ");
            // Setting TZ and clearing TimeZoneInfo's cache makes the local zone a daylight-saving
            // one for the summer session only; the old value is put back after, and a null value
            // removes the variable.
            Environment.SetEnvironmentVariable("TZ", "Europe/Berlin");
            TimeZoneInfo.ClearCachedData();
            DateTime summer = new DateTime(2026, 7, 1, 10, 15, 0);
            transactions.InsertTransaction("A1", summer, summer.AddHours(1), 10, "kWh", "CP1", 0, null);
            Environment.SetEnvironmentVariable("TZ", timeZone);
            TimeZoneInfo.ClearCachedData();

            Transactions rows = transactions.SelectTransByPersonRfidVendPointStart(_annId, "A1", "CP1", Start.AddHours(1));

            // Looking up the start 11:15 finds only the second session and none of the rows of the
            // session starting at 10:15.
            Assert.Equal(new[] { Start.AddHours(1) }, rows.Items.Select(r => r.StartDateTime));
            // The summer session yields one row starting at 10:15 and one starting at 11:00, the
            // same split as in winter.
            Assert.Equal(new[] { summer, summer.Date.AddHours(11) }, transactions.SelectTransByPersonRfidVendPointStart(_annId, "A1", "CP1", summer).Items.Select(r => r.StartDateTime));
        }

        [Fact]
        public void Select_GroupsTheRowsOfASessionByClockHourOnTheXmlPath()
        {
            RecordSession();

            // Reading back through EmTransactionsPandP.Select gives one row per clock hour, not
            // the separate rows of the first send and the resend.
            Assert.Equal(ExpectedGroupedRows(), Describe(new EmTransactionsPandP().Select(null, null, "PersonID=" + _annId)));
        }

        /// <summary>
        /// The SQL path runs where the setting DataManager is DmDbSql: in a domain of its own that
        /// reads a configuration file with that setting.
        /// </summary>
        [Fact]
        public void Select_GroupsTheSameRowsOnTheSqlPath()
        {
            RecordSession();
            string baseFolder = AppDomain.CurrentDomain.BaseDirectory;
            string configurationFile = Path.Combine(baseFolder, "DmDbSql.config");
            // The copy keeps every other setting of the test configuration and adds
            // DataManager=DmDbSql at the start of appSettings.
            File.WriteAllText(configurationFile, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Replace("<appSettings>", "<appSettings><add key=\"DataManager\" value=\"DmDbSql\" />"));
            AppDomain domain = AppDomain.CreateDomain("DmDbSql", null, new AppDomainSetup { ApplicationBase = baseFolder, ConfigurationFile = configurationFile });
            try
            {
                // A delegate to a static method can be run in the other domain without the test
                // class crossing over; the results come back through domain data as a string array
                // and an int.
                domain.DoCallBack(SelectOnTheSqlPath);

                Assert.Equal(ExpectedGroupedRows(), (string[])domain.GetData("Rows"));
                Assert.Equal(0, (int)domain.GetData("UnknownPersonRows"));
            }
            finally
            {
                // Unloading in finally keeps the extra domain from outliving a failed assertion.
                AppDomain.Unload(domain);
            }
        }

        private static void SelectOnTheSqlPath()
        {
            // Guards that the domain really read the copied configuration, so the rows below come
            // from the SQL path.
            Assert.Equal("DmDbSql", ConfigurationManager.AppSettings["DataManager"]);
            // Filters on PersonID=1 where the XML test uses _annId, so Ann's rows must have ID 1
            // here; ID 99 must give no rows.
            AppDomain.CurrentDomain.SetData("Rows", Describe(new EmTransactionsPandP().Select(null, null, "PersonID=1")));
            AppDomain.CurrentDomain.SetData("UnknownPersonRows", new EmTransactionsPandP().Select(null, null, "PersonID=99").Length);
        }

        /// <summary>
        /// A session of 15 units from 10:15 to 11:45, resent with 20 units to 11:55.
        /// </summary>
        private static void RecordSession()
        {
            EmTransactionsPandP transactions = new EmTransactionsPandP();
            transactions.InsertTransaction("A1", Start, Start.AddHours(1.5), 15, "kWh", "CP1", 0, null);
            // The resend ends at 11:55, 100 minutes after the start, so all 5 extra units fall in
            // hour 11.
            transactions.InsertTransaction("A1", Start, Start.AddMinutes(100), 20, "kWh", "CP1", 0, null);
        }

        private static string[] ExpectedGroupedRows()
        {
            // Hour 10: 7.5 units at 0.5 is 3.75; hour 11: 7.5 + 5 = 12.5 units at 0.55 is 6.875,
            // running from 11:00 to the session end.
            return new[] { "10 7.5 3.75 0.5 10:15-11:00", "11 12.5 6.875 0.55 11:00-11:55" };
        }

        private static string[] Describe(TransactionsTransaction[] rows)
        {
            // The 0.#### format drops trailing zeros, so 7.5m prints as 7.5 whatever scale the
            // stored decimal has.
            return rows.Select(r => string.Format("{0} {1:0.####} {2:0.####} {3:0.####} {4:HH:mm}-{5:HH:mm}", r.ProductCode, r.Units, r.Amount, r.SellPrice, r.StartDateTime, r.EndDateTime)).ToArray();
        }

        private static int AddPerson(PeoplePerson person)
        {
            // Child is set to the new person before Insert so SetPin can act on it; the ID is then
            // read from that same object.
            EmPeople people = new EmPeople { Child = person };
            people.Insert(person);
            people.SetPin("1234");
            return person.ID;
        }
    }
}
