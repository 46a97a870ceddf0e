// Stand-in for the framework the library is built on: its entity managers.
using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Web;
using System.Web.Security;
using FenviTec.Publisher.Common.Keys;
using FenviTec.Publisher.Data.DataEntities;

namespace FenviTec.Publisher.Data.DataManagers
{
    public class EmPeople : EmBase<People, PeoplePerson>
    {
        public PeoplePerson SelectPersonByRfid(string rfid)
        {
            return SelectChildByFilterExpressions("RFID=" + rfid);
        }

        public PeoplePerson SelectPersonByMobileNo(string mobileNo)
        {
            return SelectChildByFilterExpressions("MobileNo=" + mobileNo);
        }

        public PeoplePerson SelectPersonById(int id)
        {
            return SelectChildById(id);
        }

        /// <summary>
        /// Gives the person last selected a new seed and stores the hash of seed and PIN.
        /// </summary>
        public bool SetPin(string pin)
        {
            byte[] seed = new byte[16];
            using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
            {
                generator.GetBytes(seed);
            }
            Child.Seed = Convert.ToBase64String(seed);
            Child.PIN = HashPin(Child.Seed, pin);
            return Update(Child) > 0;
        }

        /// <summary>
        /// As SetPin, once the old PIN matches; otherwise false with the stored message.
        /// </summary>
        public bool SetPinCheckOld(string oldPin, string newPin)
        {
            if (Child.PIN != HashPin(Child.Seed, oldPin))
            {
                Message = new EmUserMessages().SelectMessageByKey(UserMessageKeys.OldPINNoMatch);
                return false;
            }
            return SetPin(newPin);
        }

        /// <summary>
        /// True, with Message set, when a person other than this one holds the RFID.
        /// </summary>
        public bool RfidInUse(int personId, string rfid)
        {
            PeoplePerson holder = new EmPeople().SelectPersonByRfid(rfid);
            if (holder == null || holder.ID == personId)
            {
                return false;
            }
            Message = new EmUserMessages().SelectMessageByKey(UserMessageKeys.RFIDInUse);
            return true;
        }

        private static string HashPin(string seed, string pin)
        {
            return FormsAuthentication.HashPasswordForStoringInConfigFile(seed + pin, ConfigurationManager.AppSettings["Hash_Algorithm"]);
        }
    }

    public class EmUserMessages : EmBase<UserMessages, UserMessagesUserMessage>
    {
        /// <summary>
        /// The stored text for the key, or null.
        /// </summary>
        public string SelectMessageByKey(string key)
        {
            UserMessagesUserMessage message = SelectChildByFilterExpressions("MessageKey=" + key);
            return message != null ? message.MessageText : null;
        }

        public string SelectPersonalisedMessageByKey(string key, PeoplePerson person)
        {
            return Personalise(SelectMessageByKey(key), person, false);
        }

        /// <summary>
        /// As SelectPersonalisedMessageByKey, for an HTML template: the details are HTML-encoded.
        /// </summary>
        public string SelectPersonalisedTemplateMessageByKey(string key, PeoplePerson person)
        {
            return Personalise(SelectMessageByKey(key), person, true);
        }

        private static string Personalise(string text, PeoplePerson person, bool html)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            Func<string, string> encode = value => html ? HttpUtility.HtmlEncode(value) : value;
            return text.Replace("{Person.Title}", encode(person.Title)).Replace("{Person.Name}", encode(person.Name)).Replace("{Person.Surname}", encode(person.Surname));
        }
    }

    public class EmProducts : EmBase<Products, ProductsProduct>
    {
        public ProductsProduct SelectProductByProductCodeAndLocationId(string productCode, int locationId)
        {
            return SelectChildByFilterExpressions("ProductCode=" + productCode + " and LocationID=" + locationId);
        }
    }

    public class EmVendPoints : EmBase<VendPoints, VendPointsVendPoint>
    {
        public VendPointsVendPoint SelectChildByRefCode(string refCode)
        {
            return SelectChildByFilterExpressions("RefCode=" + refCode);
        }
    }

    public class EmLocations : EmBase<Locations, LocationsLocation> { }

    public class EmTransactionHeaders : EmBase<TransactionHeaders, TransactionHeadersTransactionHeader> { }

    public class EmFormValidations : EmBase<FormValidations, FormValidationsFormValidation> { }

    public class EmTransactions : EmBase<Transactions, TransactionsTransaction>
    {
        public override string OrdinalFieldName
        {
            get { return "StartDateTime"; }
        }
    }
}
