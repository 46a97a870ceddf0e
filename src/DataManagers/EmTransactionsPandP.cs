/*
 * Records a charging session as one header plus one detail row per clock hour, and reads those
 * rows back grouped by hour. InsertTransaction checks the RFID, charge point and times, then
 * either extends a header found by person, RFID, charge point and start time, or builds a new one
 * with fresh customer and invoice numbers. It spreads the new units evenly over the time not yet
 * covered and writes a row for each hour, priced by that hour's product. It then adds the amount
 * to the header and saves it. Select and SelectGroupedTransactions return detail rows merged per
 * person, hour and product, from SQL or XML storage depending on configuration.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using FenviTec.Common.System.Reflection;
using FenviTec.Publisher.Common;
using FenviTec.Publisher.Data;
using FenviTec.Publisher.Data.DataEntities;
using FenviTec.Publisher.Data.DataInterfaces;
using FenviTec.Publisher.Data.DataManagers;

namespace FenviTec.ParkAndPower.Common.DataManagers
{
    public partial class EmTransactionsPandP : EmTransactions
    {
        /// <summary>
        /// Decimal places kept for the units in each hourly row and for the header's average price
        /// per unit.
        /// </summary>
        private const int DecimalPrecision = 8;
        /// <summary>
        /// Header store used to find an existing header, to number new ones and to save the header
        /// at the end of InsertTransaction.
        /// </summary>
        private readonly EmTransactionHeaders _headerManager;

        public EmTransactionsPandP()
        {
            _headerManager = new EmTransactionHeaders();
        }

        public bool InsertTransaction(string rfidNo, DateTime originalStartDateTime, DateTime newEndDateTime, decimal newTotalUnits, string unit, string vendPointRefCode, int reasonCode, string reason)
        {
            Child = new TransactionsTransaction();
            EmProducts prodManager = new EmProducts();
            EmPeople personManager = new EmPeople();
            // Get Person by RFID.
            PeoplePerson person = personManager.SelectPersonByRfid(rfidNo);
            // Each lookup failure sets Message and returns false before anything is written.
            if (person == null)
            {
                Message = "RFID not found.";
                return false;
            }
            EmVendPoints vendPointManager = new EmVendPoints();
            VendPointsVendPoint vendPoint = vendPointManager.SelectChildByRefCode(vendPointRefCode);
            if (vendPoint == null)
            {
                Message = "ChargePointID not found.";
                return false;
            }
            EmLocations locationManager = new EmLocations();
            LocationsLocation location = locationManager.SelectChildById(vendPoint.LocationID);
            // A missing location does not stop the insert; the header then carries an empty
            // location name.
            string locationName = location != null ? location.LocationName : string.Empty;
            double durationSeconds = Math.Round(newEndDateTime.Subtract(originalStartDateTime).TotalSeconds, 0);
            // The span is rounded to whole seconds first, so an end 0.4 seconds after the start
            // rounds to 0 and is rejected.
            if (durationSeconds <= 0)
            {
                Message = "Start time must be earlier than end time by more than a second.";
                return false;
            }
            // Get Original Transaction.
            TransactionHeadersTransactionHeader header = SelectHeaderByPersonRfidVendPointStart(person.ID, rfidNo, vendPointRefCode, originalStartDateTime);
            decimal additionalUnits = newTotalUnits;
            DateTime transactionStartDateTime = originalStartDateTime;
            if(header != null)
            {
                additionalUnits = newTotalUnits - header.TotalUnits;
                transactionStartDateTime = header.EndDateTime;
                // Only update the Header Values that will be the same for all transactions.
                header.TotalUnits = newTotalUnits;
                header.EndDateTime = newEndDateTime;
                header.MessageCode = reasonCode;
                header.MessageCodeSpecified = true;
                header.Message = reason;
            }
            // If Header does not exists then we need to create it
            if(header == null)
            {
                // Create Original Header
                header = new TransactionHeadersTransactionHeader
                    {
                        RFID = person.RFID,
                        PersonID = person.ID,
                        PersonIDSpecified = true,
                        CustRefNo = _headerManager.GetNewMaxValue(ReflectionUtility.GetPropertyName<TransactionHeadersTransactionHeader, long>(i => i.CustRefNo), new EmPeople().ForeignKeyFieldName, person.ID),
                        InvoiceNo = _headerManager.GetNewMaxValue(ReflectionUtility.GetPropertyName<TransactionsTransaction, long>(i => i.InvoiceNo)),
                        Title = person.Title,
                        Name = person.Name,
                        Surname = person.Surname,
                        StartDateTime = originalStartDateTime,
                        StartDateTimeSpecified = true,
                        EndDateTime = newEndDateTime,
                        EndDateTimeSpecified = true,
                        TransactionDateTime = originalStartDateTime,
                        TransactionDateTimeSpecified = true,
                        VendPointRefCode = vendPointRefCode,
                        LocationID = vendPoint.LocationID,
                        LocationIDSpecified = true,
                        LocationName = locationName,
                        Unit = unit,
                        TotalUnits = newTotalUnits,
                        TotalUnitsSpecified = true,
                        AvgPricePerUnitSpecified = true,
                        TotalAmountSpecified = true,
                        LastUpdatedDateTime = DateTime.Now,
                        LastUpdatedDateTimeSpecified = true,
                        MessageCode = reasonCode,
                        MessageCodeSpecified = true,
                        Message = reason
                    };
            }

            // Average the units over the period to get an hourly rate; a resend with the same end
            // time has no period left and adds no units to the rows.
            decimal hours = GetDateDiffAsDecimalHour(transactionStartDateTime, newEndDateTime);
            // Example: 8 additional units over 1 hour 20 minutes (4800 seconds, 1.333333333333333
            // hours) gives about 6 units per hour.
            decimal unitsPerHour = hours != 0 ? additionalUnits / hours : 0;
            // Sum of each hourly row's units times that hour's sell price; it is added to the
            // header total after the loop.
            decimal additionalAmount = 0;
            // The loop walks every calendar day from start to end and, within each day, every
            // clock hour. The first and last hours are cut to the real start and end times, so
            // those rows carry part-hour units. An end on the hour closes the hour before it.
            DateTime lastHourDateTime = newEndDateTime.AddTicks(-1);
            // Trace: a start of 23:40 and an end of 01:10 the next day gives hour 23 on the first
            // day, then hours 0 and 1 on the second.
            for (DateTime day = transactionStartDateTime.Date; day <= lastHourDateTime.Date; day = day.AddDays(1))
            {
                // The reason code and text stay 0 and null on every row except the final hour's,
                // which carries the caller's reason.
                int chargeReasonCode = 0;
                string chargeReason = null;
                int startHour = 0;
                if (day == transactionStartDateTime.Date)
                {
                    startHour = transactionStartDateTime.Hour;
                }
                int endHour = 23;
                if (day == lastHourDateTime.Date)
                {
                    endHour = lastHourDateTime.Hour;
                }
                for (int hour = startHour; hour <= endHour; hour++)
                {
                    DateTime startDateTime = day.AddHours(hour);
                    if (day == transactionStartDateTime.Date && hour == transactionStartDateTime.Hour)
                    {
                        startDateTime = transactionStartDateTime;
                    }
                    // For hour 23, AddHours(24) gives the next day's midnight.
                    DateTime endDateTime = day.AddHours(hour + 1);
                    if (day == lastHourDateTime.Date && hour == lastHourDateTime.Hour)
                    {
                        endDateTime = newEndDateTime;
                        chargeReasonCode = reasonCode;
                        chargeReason = reason;
                    }
                    // Example: at 6 units per hour, the 09:40 to 10:00 slot gets 2 units and a
                    // full 10:00 to 11:00 slot gets 6. Because each row is rounded to 8 places,
                    // the rows' sum can differ from additionalUnits in the last places.
                    decimal unitsUsed = Math.Round(unitsPerHour * GetDateDiffAsDecimalHour(startDateTime, endDateTime), DecimalPrecision);
                    // Each clock hour is priced by the location's product whose code is the
                    // two-digit hour, "00" to "23", so the rate can vary by time of day.
                    ProductsProduct product = prodManager.SelectProductByProductCodeAndLocationId(hour.ToString("00"), vendPoint.LocationID);
                    if (product != null)
                    {
                        additionalAmount += unitsUsed * product.SellPrice;
                       
                        // A failed detail insert only sets Message; the loop goes on, and the
                        // method's result depends on the header save alone.
                        if (!AddTransactionDetail(header.InvoiceNo, person, header.CustRefNo, header.StartDateTime, startDateTime, endDateTime, product, unitsUsed, unit, vendPointRefCode, vendPoint.LocationID, chargeReasonCode, chargeReason))
                        {
                            Message = "Transaction Detail Insert failed.";
                        }
                    }
                    else
                    {
                        // A missing hourly product skips that row and its amount, but the header
                        // is still saved with the new units total, and the method can still return
                        // true.
                        Message = "Product not found.";
                    }
                }
            }
            // The amount accumulates across resends. The average is taken over the new total
            // units; a total of zero units has an average of zero.
            header.TotalAmount = header.TotalAmount + additionalAmount;
            // Example: a stored amount of 3.00 plus 1.50 over a total of 16 units gives an average
            // of 0.28125.
            header.AvgPricePerUnit = newTotalUnits != 0 ? Math.Round(header.TotalAmount / newTotalUnits, DecimalPrecision) : 0;
            // Returns false only when the header save reports zero or less; problems with detail
            // rows show only in Message.
            if (_headerManager.UpdateOrInsertChild(header) <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds one detail row from the person, the product and the time slot, using the header's
        /// invoice and customer numbers. The header's start becomes the row's
        /// TransactionStartDateTime, which ties the row to its session. Returns false on a null
        /// product or when Insert reports zero or less.
        /// </summary>
        private bool AddTransactionDetail(long invoiceNo, PeoplePerson person, long personRef, DateTime transactionStartDateTime, DateTime startDateTime, DateTime endDateTime, ProductsProduct product, decimal noUnits, string unit, string chargePointId, int locationId, int reasonCode, string reason)
        {
            if (product == null) return false;
            TransactionsTransaction transaction = new TransactionsTransaction
                {
                    RFID = person.RFID,
                    InvoiceNo = invoiceNo,
                    InvoiceNoSpecified = true,
                    PersonID = person.ID,
                    PersonIDSpecified = true,
                    CustRefNo = personRef,
                    CustRefNoSpecified = true,
                    Title = person.Title,
                    Name = person.Name,
                    Surname = person.Surname,
                    ProductID = product.ID,
                    ProductIDSpecified = true,
                    ProductCode = product.ProductCode,
                    SellPrice = product.SellPrice,
                    SellPriceSpecified = true,
                    Units = noUnits,
                    UnitsSpecified = true,
                    Unit = unit,
                    StartDateTime = startDateTime,
                    StartDateTimeSpecified = true,
                    EndDateTime = endDateTime,
                    EndDateTimeSpecified = true,
                    TransactionStartDateTime = transactionStartDateTime,
                    TransactionStartDateTimeSpecified = true,
                    VendPointRefCode = chargePointId,
                    LocationID = locationId,
                    LocationIDSpecified = true,
                    MessageCode = reasonCode,
                    MessageCodeSpecified = true,
                    Message = reason,
                    LastUpdatedDateTime = DateTime.Now,
                    LastUpdatedDateTimeSpecified = true
                };
            if (Insert(transaction) <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Empty arguments fall back to the ordinal field, the ordinal direction and the default
        /// filter. The rows come from the grouped query, not from the raw detail rows.
        /// </summary>
        public override TransactionsTransaction[] Select(string SortExpression, string SortDirection, string FilterExpressions)
        {
            if (string.IsNullOrEmpty(SortExpression))
            {
                SortExpression = OrdinalFieldName;
            }
            if (string.IsNullOrEmpty(SortDirection))
            {
                SortDirection = OrdinalSortDirection;
            }
            if (string.IsNullOrEmpty(FilterExpressions))
            {
                FilterExpressions = DefaultFilterExpressions;
            }

            return Sort(SelectGroupedTransactions(FilterExpressions), SortExpression, SortDirection).ToArray();
        }

        /// <summary>Loads the object from the database given a person id, rfid, chargepoint ref and a start date.</summary>
        /// <returns>Returns the original header.</returns>
        public TransactionHeadersTransactionHeader SelectHeaderByPersonRfidVendPointStart(int personId, string rfId, string vendPointRefCode, DateTime startDateTime)
        {
            StringBuilder filterExpressions = new StringBuilder();
            // Property names are read from the lambda expressions, so the filter reads like
            // "PersonID=5 and RFID=... and ...", with every value written as plain text without
            // quotes.
            filterExpressions.AppendFormat("{0}={1}", ReflectionUtility.GetPropertyName<TransactionHeadersTransactionHeader, int>(i => i.PersonID), personId);
            filterExpressions.AppendFormat(" and {0}={1}", ReflectionUtility.GetPropertyName<TransactionHeadersTransactionHeader, string>(i => i.RFID), rfId);
            filterExpressions.AppendFormat(" and {0}={1}", ReflectionUtility.GetPropertyName<TransactionHeadersTransactionHeader, string>(i => i.VendPointRefCode), vendPointRefCode);
            // The DateTime is written in its default culture format, which leaves out fractional
            // seconds.
            filterExpressions.AppendFormat(" and {0}={1}",ReflectionUtility.GetPropertyName<TransactionHeadersTransactionHeader, DateTime>(i => i.StartDateTime), startDateTime);
            return _headerManager.SelectChildByFilterExpressions(filterExpressions.ToString());
        }

        /// <summary>
        /// Same filter as the header lookup, but on detail rows and matched on
        /// TransactionStartDateTime, so it selects the rows written for that session.
        /// </summary>
        public Transactions SelectTransByPersonRfidVendPointStart(int personId, string rfId, string vendPointRefCode, DateTime startDateTime)
        {
            StringBuilder filterExpressions = new StringBuilder();
            filterExpressions.AppendFormat("{0}={1}", ReflectionUtility.GetPropertyName<TransactionsTransaction, int>(i => i.PersonID), personId);
            filterExpressions.AppendFormat(" and {0}={1}", ReflectionUtility.GetPropertyName<TransactionsTransaction, string>(i => i.RFID), rfId);
            filterExpressions.AppendFormat(" and {0}={1}", ReflectionUtility.GetPropertyName<TransactionsTransaction, string>(i => i.VendPointRefCode), vendPointRefCode);
            filterExpressions.AppendFormat(" and {0}={1}", ReflectionUtility.GetPropertyName<TransactionsTransaction, DateTime>(i => i.TransactionStartDateTime), startDateTime);
            return SelectChildrenByFilterExpressions(filterExpressions.ToString());
        }

        public List<TransactionsTransaction> SelectGroupedTransactions(string filterExpressions)
        {
            // Only the exact, case-sensitive value "DmDbSql" selects SQL; any other value, or a
            // missing setting, takes the XML path.
            return string.Equals(ConfigurationManager.AppSettings["DataManager"], "DmDbSql") ? SelectGroupedTransactionsSql(filterExpressions) : SelectGroupedTransactionsXml(filterExpressions);
        }

        private List<TransactionsTransaction> SelectGroupedTransactionsSql(string expressions)
        {
            DmDbSql<Transactions, TransactionsTransaction> dataManager = new DmDbSql<Transactions, TransactionsTransaction>(ForeignKeyFieldName);
            List<Argument> args = DmBase.ParseFilterExpressions<Transactions, TransactionsTransaction>(expressions);

            // Rows are grouped by person, product, message, unit, dimensions, session start, and
            // the year, month, day and hour of StartDateTime, so rows from several resends that
            // fall in the same clock hour merge. Example: a 10:00 to 10:30 row with 3 units and a
            // later resend's 10:30 to 11:00 row with 3 units become one 10:00 to 11:00 row of 6
            // units.
            StringBuilder builder = new StringBuilder("SELECT \r\n      MAX(InvoiceNo) InvoiceNo,MAX(CustRefNo) CustRefNo,[Surname],[Name],[Title] ,[PersonID]\r\n      ,MIN(StartDateTime) StartDateTime\r\n      ,MAX(EndDateTime) EndDateTime\r\n      ,[TransactionStartDateTime]\r\n      ,[ProductID],[ProductCode],[Description]\r\n      ,AVG(SellPrice) SellPrice,AVG(PricePerUnit) PricePerUnit,[Unit]\r\n      ,[Weight],[WeightUnit],[Width],[Height],[Depth],[DimensionsUnit]\r\n      ,[MessageCode], [Message]\r\n      ,SUM(Units) Units,SUM(Amount) Amount\r\n      ,MAX([LastUpdatedDateTime]) [LastUpdatedDateTime]\r\n      FROM tblTransaction");
            if (args != null)
            {
                // Filter values become SQL parameters built by GetSqlParamArgs and joined with
                // AND; with no parsed arguments, the query has no WHERE clause.
                builder.AppendFormat(" WHERE {0}", dataManager.GetSqlParamArgs(args, "AND", true));
            }
            // MessageCode and Message are grouping keys, so a final-hour row that carries a reason
            // stays apart from rows without a reason in the same hour.
            builder.Append(" GROUP BY \r\n      [Name],[Surname],[Title],[PersonID]\r\n      ,DATEPART(yyyy, StartDateTime)\r\n      ,DATEPART(mm, StartDateTime)\r\n      ,DATEPART(dd, StartDateTime)\r\n      ,DATEPART(hh, StartDateTime)\r\n      ,[TransactionStartDateTime],[ProductID],[ProductCode],[Description]\r\n      ,[MessageCode], [Message]\r\n      ,[Unit],\r\n      [Weight],[WeightUnit],[Width],[Height],[Depth],[DimensionsUnit]");
            return dataManager.SelectChildrenByExpression<TransactionsTransaction>(builder.ToString(), args);
        }

        /// <summary>
        /// Hours as a decimal from whole seconds, for example 5400 seconds gives 1.5.
        /// </summary>
        private static decimal GetDateDiffAsDecimalHour(DateTime startDateTime, DateTime endDateTime)
        {
            // The division is done in double, and Convert.ToDecimal keeps at most 15 significant
            // digits, so 1200 seconds gives 0.333333333333333.
            return Convert.ToDecimal(Math.Round(endDateTime.Subtract(startDateTime).TotalSeconds, 0) / 3600);
        }
    }
}
