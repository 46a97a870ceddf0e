// Stand-in for the framework the library is built on: its XML-serializable entities and their
// collections, with the members that the library reads or sets.
using System;
using System.Collections.Generic;
using FenviTec.Publisher.Data.DataInterfaces;

namespace FenviTec.Publisher.Data.DataEntities
{
    /// <summary>
    /// A collection of entities as stored in one XML file.
    /// </summary>
    public class EntityCollection<TChild> : IEntityCollection<TChild>
    {
        public List<TChild> Items { get; set; } = new List<TChild>();
    }

    public class People : EntityCollection<PeoplePerson> { }
    public class VerifyUserResponses : EntityCollection<VerifyUserResponsesVerifyUserResponse> { }
    public class TransactionHeaders : EntityCollection<TransactionHeadersTransactionHeader> { }
    public class Transactions : EntityCollection<TransactionsTransaction> { }
    public class Products : EntityCollection<ProductsProduct> { }
    public class VendPoints : EntityCollection<VendPointsVendPoint> { }
    public class Locations : EntityCollection<LocationsLocation> { }
    public class UserMessages : EntityCollection<UserMessagesUserMessage> { }
    public class FormValidations : EntityCollection<FormValidationsFormValidation> { }

    public class PeoplePerson : IEntity
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public string Email { get; set; }
        public string MobileNo { get; set; }
        public string RFID { get; set; }
        public string Seed { get; set; }
        public string PIN { get; set; }
        public bool Active { get; set; }
        public int NoTimesLoggedIn { get; set; }
        public string VehicleType { get; set; }
        public string VehicleMake { get; set; }
        public string VehicleModel { get; set; }
        public int VehicleYearOfProduction { get; set; }
        public string VehicleRegistrationNo { get; set; }
    }

    public class VerifyUserResponsesVerifyUserResponse : IEntity
    {
        public int ID { get; set; }
        public bool ValidUser { get; set; }
        public bool ValidUserSpecified { get; set; }
        public string Message { get; set; }
        public string RFID { get; set; }
        public string MobileNo { get; set; }
        public DateTime ResponseDateTime { get; set; }
        public bool ResponseDateTimeSpecified { get; set; }
    }

    public class TransactionHeadersTransactionHeader : IEntity
    {
        public int ID { get; set; }
        public long InvoiceNo { get; set; }
        public long CustRefNo { get; set; }
        public string RFID { get; set; }
        public int PersonID { get; set; }
        public bool PersonIDSpecified { get; set; }
        public string Title { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public DateTime StartDateTime { get; set; }
        public bool StartDateTimeSpecified { get; set; }
        public DateTime EndDateTime { get; set; }
        public bool EndDateTimeSpecified { get; set; }
        public DateTime TransactionDateTime { get; set; }
        public bool TransactionDateTimeSpecified { get; set; }
        public string VendPointRefCode { get; set; }
        public int LocationID { get; set; }
        public bool LocationIDSpecified { get; set; }
        public string LocationName { get; set; }
        public string Unit { get; set; }
        public decimal TotalUnits { get; set; }
        public bool TotalUnitsSpecified { get; set; }
        public decimal AvgPricePerUnit { get; set; }
        public bool AvgPricePerUnitSpecified { get; set; }
        public decimal TotalAmount { get; set; }
        public bool TotalAmountSpecified { get; set; }
        public int MessageCode { get; set; }
        public bool MessageCodeSpecified { get; set; }
        public string Message { get; set; }
        public DateTime LastUpdatedDateTime { get; set; }
        public bool LastUpdatedDateTimeSpecified { get; set; }
    }

    public class TransactionsTransaction : IEntity
    {
        private decimal? _amount;

        public int ID { get; set; }
        public long InvoiceNo { get; set; }
        public bool InvoiceNoSpecified { get; set; }
        public long CustRefNo { get; set; }
        public bool CustRefNoSpecified { get; set; }
        public string RFID { get; set; }
        public int PersonID { get; set; }
        public bool PersonIDSpecified { get; set; }
        public string Title { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public int ProductID { get; set; }
        public bool ProductIDSpecified { get; set; }
        public string ProductCode { get; set; }
        public string Description { get; set; }
        public decimal SellPrice { get; set; }
        public bool SellPriceSpecified { get; set; }
        public decimal PricePerUnit { get; set; }
        public decimal Units { get; set; }
        public bool UnitsSpecified { get; set; }
        public string Unit { get; set; }

        /// <summary>
        /// The row's units times its sell price, unless a value was set (a stored or grouped row).
        /// </summary>
        public decimal Amount
        {
            get { return _amount ?? Units * SellPrice; }
            set { _amount = value; }
        }

        public decimal Weight { get; set; }
        public string WeightUnit { get; set; }
        public decimal Width { get; set; }
        public decimal Height { get; set; }
        public decimal Depth { get; set; }
        public string DimensionsUnit { get; set; }
        public DateTime StartDateTime { get; set; }
        public bool StartDateTimeSpecified { get; set; }
        public DateTime EndDateTime { get; set; }
        public bool EndDateTimeSpecified { get; set; }
        public DateTime TransactionStartDateTime { get; set; }
        public bool TransactionStartDateTimeSpecified { get; set; }
        public string VendPointRefCode { get; set; }
        public int LocationID { get; set; }
        public bool LocationIDSpecified { get; set; }
        public int MessageCode { get; set; }
        public bool MessageCodeSpecified { get; set; }
        public string Message { get; set; }
        public DateTime LastUpdatedDateTime { get; set; }
        public bool LastUpdatedDateTimeSpecified { get; set; }
    }

    public class ProductsProduct : IEntity
    {
        public int ID { get; set; }
        public string ProductCode { get; set; }
        public int LocationID { get; set; }
        public decimal SellPrice { get; set; }
    }

    public class VendPointsVendPoint : IEntity
    {
        public int ID { get; set; }
        public string RefCode { get; set; }
        public int LocationID { get; set; }
    }

    public class LocationsLocation : IEntity
    {
        public int ID { get; set; }
        public string LocationName { get; set; }
    }

    public class UserMessagesUserMessage : IEntity
    {
        public int ID { get; set; }
        public string MessageKey { get; set; }
        public string MessageText { get; set; }
    }

    /// <summary>
    /// One allowed value of a form-validation key, such as a vehicle type.
    /// </summary>
    public class FormValidationsFormValidation : IEntity
    {
        public int ID { get; set; }
        public string FormValKey { get; set; }
        public string Value { get; set; }
    }
}
