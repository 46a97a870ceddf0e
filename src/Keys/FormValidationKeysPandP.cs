/*
 * Adds the form field keys for RFID, PIN and vehicle type to the inherited validation keys.
 */
using FenviTec.Publisher.Common.Security;

namespace FenviTec.ParkAndPower.Common.Keys
{
    public class FormValidationKeysPandP : FormValidationKeys 
    {
        public const string RfId = "RfId";
        public const string PinNo = "PinNo";
        public const string VehicleType = "VehicleType";
    }
}
