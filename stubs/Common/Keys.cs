// Stand-in for the framework the library is built on: its base key classes, and the filter
// argument that its data managers share.
namespace FenviTec.Publisher.Common
{
    /// <summary>
    /// One "Name=Value" term of a filter expression, its value typed as the entity's field.
    /// </summary>
    public class Argument
    {
        public Argument(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }
    }
}

namespace FenviTec.Publisher.Common.Security
{
    public class FormValidationKeys
    {
    }
}

namespace FenviTec.Publisher.Common.Keys
{
    public class UserMessageKeys
    {
        public const string NewPinEmailSubject = "NewPinEmailSubject";
        public const string NewPinEmailHTML = "NewPinEmailHTML";
        public const string NewPinEmailText = "NewPinEmailText";
        public const string OldPINNoMatch = "OldPINNoMatch";
        public const string RFIDInUse = "RFIDInUse";
    }
}
