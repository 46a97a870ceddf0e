/*
 * Looks up a person by RFID number or mobile number, and accepts them only when a salted hash of
 * the supplied PIN matches the stored one and the account is active. On each failure it returns
 * null and puts a user-facing text, fetched by key from the message store, in Message. Child keeps
 * whatever record the lookup found, or null.
 */
using FenviTec.ParkAndPower.Common.Keys;
using FenviTec.Publisher.Data.DataEntities;
using FenviTec.Publisher.Data.DataManagers;

namespace FenviTec.ParkAndPower.Common.DataManagers
{
    public class EmPeoplePandP : EmPeople
    {
        public PeoplePerson SelectPersonByRfidAndPin(string rfidNo, string pinNo)
        {
            return SelectPersonByRfidOrMobileNoAndPin(rfidNo, null, pinNo);
        }

        public PeoplePerson SelectPersonByMobileNoAndPin(string mobileNo, string pinNo)
        {
            return SelectPersonByRfidOrMobileNoAndPin(null, mobileNo, pinNo);
        }

        public PeoplePerson SelectPersonByRfidOrMobileNoAndPin(string rfidNo, string mobileNo, string pinNo)
        {
            var messageManager = new EmUserMessages();

            // Find User record.
            if (!string.IsNullOrEmpty(rfidNo))
            {
                Child = SelectPersonByRfid(rfidNo);
                if (Child == null)
                {
                    Message = messageManager.SelectMessageByKey(UserMessageKeysPandP.RFIDNoMatch);
                    return null;
                }
            }
            else
            {
                Child = SelectPersonByMobileNo(mobileNo);
                if (Child == null)
                {
                    Message = messageManager.SelectMessageByKey(UserMessageKeysPandP.MobileNoNoMatch);
                    return null;
                }
            }

            // TEST PIN only if we have a record for the Person.
            if (Child != null)
            {
                // Generate PIN hash
                var pinHash = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(Child.Seed + pinNo, System.Configuration.ConfigurationManager.AppSettings["Hash_Algorithm"]);

                // The stored PIN must equal the hash of the person's Seed followed by the PIN,
                // using the algorithm named in the Hash_Algorithm app setting, so both must match
                // how the PIN was saved.
                if (Child.PIN == pinHash)
                {
                    // A correct PIN on an inactive account is still refused, with the
                    // AccountInactive message.
                    if (Child.Active == true)
                        return Child;
                    Message = messageManager.SelectMessageByKey("AccountInactive");
                    return null;
                }

                Message = messageManager.SelectMessageByKey(UserMessageKeysPandP.PINNoMatch);
                return null;

            }

            Message = messageManager.SelectMessageByKey(UserMessageKeysPandP.RFIDMobileNoNoMatch);
            return null;
        }
    }
}
