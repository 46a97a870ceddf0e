<%@ WebService Language="C#" Class="ChargePoint" %>
using System;
using System.Web.Services;
using FenviTec.ParkAndPower.Common.Controllers;
using FenviTec.ParkAndPower.Common.DataManagers;
using FenviTec.Publisher.Data.DataEntities;

/// <summary>
/// The service that charge points call.
/// </summary>
[WebService(Namespace = "http://localhost/ChargePoint")]
public class ChargePoint : WebService
{
    [WebMethod]
    public VerifyUserResponsesVerifyUserResponse VerifyUserRfid(string rfidNo, string pinNo)
    {
        return new AuthenticationPandP().VerifyUserRfid(rfidNo, pinNo);
    }

    [WebMethod]
    public VerifyUserResponsesVerifyUserResponse VerifyUserMobileNo(string mobileNo, string pinNo)
    {
        return new AuthenticationPandP().VerifyUserMobileNo(mobileNo, pinNo);
    }

    [WebMethod]
    public bool InsertTransaction(string rfidNo, DateTime startDateTime, DateTime endDateTime, decimal totalUnits, string unit, string chargePointId, int reasonCode, string reason)
    {
        return new EmTransactionsPandP().InsertTransaction(rfidNo, startDateTime, endDateTime, totalUnits, unit, chargePointId, reasonCode, reason);
    }

    [WebMethod]
    public Transactions SelectTransByPersonRfidVendPointStart(int personId, string rfidNo, string chargePointId, DateTime startDateTime)
    {
        return new EmTransactionsPandP().SelectTransByPersonRfidVendPointStart(personId, rfidNo, chargePointId, startDateTime);
    }
}
