/*
 * Checks a person's credentials, an RFID number or a mobile number together with a PIN, and builds
 * a verification response. The response is passed to a response manager's Insert before it is
 * returned. The two convenience methods fill the unused identifier with null and delegate to
 * VerifyUser. VerifyUser picks the lookup, then fills in the display message and identifiers on
 * success, or the lookup's message on failure.
 */
using System;
using FenviTec.ParkAndPower.Common.DataManagers;
using FenviTec.Publisher.Data.DataEntities;
using FenviTec.Publisher.Data.DataManagers;
using FenviTec.Publisher.WebUI.Controllers;

namespace FenviTec.ParkAndPower.Common.Controllers
{
    public class AuthenticationPandP : Authentication
    {
        private readonly EmPeoplePandP _emPeople;

        public AuthenticationPandP()
        {
            _emPeople = new EmPeoplePandP();
        }

        public VerifyUserResponsesVerifyUserResponse VerifyUserRfid(string rfidNo, string pinNo)
        {
            return VerifyUser(rfidNo, null, pinNo);
        }

        public VerifyUserResponsesVerifyUserResponse VerifyUserMobileNo(string mobileNo, string pinNo)
        {
            return VerifyUser(null, mobileNo, pinNo);
        }

        public VerifyUserResponsesVerifyUserResponse VerifyUser(string rfidNo, string mobileNo, string pinNo)
        {
            EmBase<VerifyUserResponses, VerifyUserResponsesVerifyUserResponse> verifyEm = new EmBase<VerifyUserResponses, VerifyUserResponsesVerifyUserResponse>();
            VerifyUserResponsesVerifyUserResponse verifyUserResponse = new VerifyUserResponsesVerifyUserResponse();
            // A non-empty RFID takes precedence, so the mobile number is ignored whenever both are
            // given.
            PeoplePerson person = !string.IsNullOrEmpty(rfidNo) ? _emPeople.SelectPersonByRfidAndPin(rfidNo, pinNo) : _emPeople.SelectPersonByMobileNoAndPin(mobileNo, pinNo);
            // A person who matches but is inactive is rejected the same way as no match at all.
            if (person != null && person.Active)
            {
                verifyUserResponse.ValidUser = true;
                if (!string.IsNullOrEmpty(person.Title))
                {
                    verifyUserResponse.Message = person.Title + " ";
                }
                // With no title, Message is still null here, and string concatenation treats null
                // as empty, giving "Name Surname".
                verifyUserResponse.Message += person.Name + " " + person.Surname;
                verifyUserResponse.RFID = person.RFID;
                verifyUserResponse.MobileNo = person.MobileNo;
            }
            else
            {
                verifyUserResponse.ValidUser = false;
                verifyUserResponse.Message = _emPeople.Message;
                verifyUserResponse.MobileNo = "0";
            }
            verifyUserResponse.ValidUserSpecified = true;
            verifyUserResponse.ResponseDateTime = DateTime.UtcNow;
            verifyUserResponse.ResponseDateTimeSpecified = true;
            verifyEm.Insert(verifyUserResponse);
            return verifyUserResponse;
        }
    }
}
