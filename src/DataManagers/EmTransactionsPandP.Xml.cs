/*
 * Summarises the stored transactions that match a filter, one row per hour for each person,
 * product, message and set of measurements. SelectChildrenByFilterExpressions supplies the
 * matching stored rows. LINQ groups them by a composite key and builds one new
 * TransactionsTransaction per group. No filtered rows gives an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using FenviTec.Publisher.Data.DataEntities;

namespace FenviTec.ParkAndPower.Common.DataManagers
{
    public partial class EmTransactionsPandP
    {
        /// <summary>
        /// The XML twin of SelectGroupedTransactionsSql: the stored rows that match the filter,
        /// grouped by person, product, message and the clock hour of StartDateTime, with the same
        /// maxima, minima, sums and averages.
        /// </summary>
        private List<TransactionsTransaction> SelectGroupedTransactionsXml(string filterExpressions)
        {
            // StartDateTime.Date.AddHours(StartDateTime.Hour) cuts the time down to its hour, so
            // 14:37:12 becomes 14:00:00 on the same day. The key also holds
            // TransactionStartDateTime exactly, so rows in the same hour with different
            // transaction starts stay apart. Strings in the key match case-sensitively. Rows at
            // 14:05 and 14:50 with Units 2 and 3 and SellPrice 10 and 12, and otherwise equal
            // keys, give one row with Units 5 and SellPrice 11. Every group has at least one row,
            // so Max, Min and Average never meet an empty set.
            return SelectChildrenByFilterExpressions(filterExpressions).Items
                .GroupBy(i => new { i.Name, i.Surname, i.Title, i.PersonID, Hour = i.StartDateTime.Date.AddHours(i.StartDateTime.Hour), i.TransactionStartDateTime, i.ProductID, i.ProductCode, i.Description, i.MessageCode, i.Message, i.Unit, i.Weight, i.WeightUnit, i.Width, i.Height, i.Depth, i.DimensionsUnit })
                .Select(g => new TransactionsTransaction
                    {
                        InvoiceNo = g.Max(i => i.InvoiceNo),
                        CustRefNo = g.Max(i => i.CustRefNo),
                        Surname = g.Key.Surname,
                        Name = g.Key.Name,
                        Title = g.Key.Title,
                        PersonID = g.Key.PersonID,
                        StartDateTime = g.Min(i => i.StartDateTime),
                        EndDateTime = g.Max(i => i.EndDateTime),
                        TransactionStartDateTime = g.Key.TransactionStartDateTime,
                        ProductID = g.Key.ProductID,
                        ProductCode = g.Key.ProductCode,
                        Description = g.Key.Description,
                        SellPrice = g.Average(i => i.SellPrice),
                        PricePerUnit = g.Average(i => i.PricePerUnit),
                        Unit = g.Key.Unit,
                        Weight = g.Key.Weight,
                        WeightUnit = g.Key.WeightUnit,
                        Width = g.Key.Width,
                        Height = g.Key.Height,
                        Depth = g.Key.Depth,
                        DimensionsUnit = g.Key.DimensionsUnit,
                        MessageCode = g.Key.MessageCode,
                        Message = g.Key.Message,
                        Units = g.Sum(i => i.Units),
                        Amount = g.Sum(i => i.Amount),
                        LastUpdatedDateTime = g.Max(i => i.LastUpdatedDateTime)
                    })
                .ToList();
        }
    }
}
