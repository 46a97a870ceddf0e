/*
 * Message keys for the RFID, mobile and PIN lookups. The new-PIN email keys hide the inherited
 * constants of the same name, so references made through this class get these values.
 */
using FenviTec.Publisher.Common.Keys;

namespace FenviTec.ParkAndPower.Common.Keys
{
    public class UserMessageKeysPandP : UserMessageKeys
    {
        public const string RFIDNoMatch = "RFIDNoMatch";
        public const string MobileNoNoMatch = "MobileNoNoMatch";
        public const string RFIDMobileNoNoMatch = "RFIDMobileNoNoMatch";
        public const string PINNoMatch = "PINNoMatch";
        public new const string NewPinEmailSubject = "NewPinEmailSubject";
        public new const string NewPinEmailHTML = "NewPinEmailHTML";
        public new const string NewPinEmailText = "NewPinEmailText";
    }
}
