/*
 * Base window for these forms, so that form validation reads its keys from
 * FormValidationKeysPandP.
 */
using FenviTec.ParkAndPower.Common.Keys;
using FenviTec.Publisher.WebUI.Windows;

namespace FenviTec.ParkAndPower.Common.Windows
{
    public class UcPandPBase : UcFormWindow
    {
        public UcPandPBase()
        {
            FormValKeysType = typeof (FormValidationKeysPandP);
        }
    }
}
