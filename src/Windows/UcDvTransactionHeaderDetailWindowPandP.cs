/*
 * Binds the generic transaction header detail window to the header and transaction entity types,
 * with EmTransactionHeaders as its manager and EmTransactionsPandP as GvType.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using FenviTec.Publisher.Data.DataEntities;
using FenviTec.Publisher.Data.DataManagers;
using FenviTec.Publisher.WebUI.Windows;
using FenviTec.ParkAndPower.Common.DataManagers;

namespace FenviTec.ParkAndPower.Common.Windows
{
    public class UcDvTransactionHeaderDetailWindowPandP : UcDvTransactionHeaderDetailWindowBase<TransactionHeaders, TransactionHeadersTransactionHeader, Transactions, TransactionsTransaction>
    {
        public UcDvTransactionHeaderDetailWindowPandP()
        {
            Em = new EmTransactionHeaders();
            GvType = new EmTransactionsPandP();
        }
    }
}
