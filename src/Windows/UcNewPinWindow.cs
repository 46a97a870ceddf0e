/*
 * Handles the new-PIN form. On submit it finds the logged-in person, asks Authentication for a new
 * PIN and emails it, marking the form saved only when the mail is sent. The subject, plain text
 * and HTML body come from personalised stored messages keyed by UserMessageKeysPandP. Built-in
 * fallbacks cover an empty subject or text.
 */
using System;
using System.Configuration;
using System.Text;
using FenviTec.ParkAndPower.Common.Keys;
using FenviTec.Publisher.Data.DataEntities;
using FenviTec.Publisher.Data.DataManagers;
using FenviTec.Publisher.WebUI.Controllers;

namespace FenviTec.ParkAndPower.Common.Windows
{
    public class UcNewPinWindow : UcPandPBase
    {
        /// <summary>
        /// Source of the personalised subject, plain text and HTML template for the email.
        /// </summary>
        private readonly EmUserMessages _messageEntityManager;

        public UcNewPinWindow()
        {
            _messageEntityManager = new EmUserMessages();
        }

        public override void SubmitClick(object sender, EventArgs e)
        {
            Authentication authentication = new Authentication();
            EmPeople personManager = new EmPeople();
            int userId = authentication.GetPersonId();
            if (userId > 0)
            {
                PeoplePerson person = personManager.SelectChildById(userId);
                if (person.ID > 0)
                {
                    string pin = authentication.GetNewPin(person);
                    // A failed send leaves the form state as it was, with ErrorContent set by
                    // SendNewPin; base.SubmitClick runs either way.
                    if (SendNewPin(person, pin))
                        CurrentFormState = "saved";
                }
            }
            base.SubmitClick(sender, e);
        }

        private bool SendNewPin(PeoplePerson person, string pin)
        {
            string domainName = ConfigurationManager.AppSettings["Domain_Name"];
            string subject = _messageEntityManager.SelectPersonalisedMessageByKey(UserMessageKeysPandP.NewPinEmailSubject, person);
            if (string.IsNullOrEmpty(subject))
            {
                subject = "New PIN for " + domainName;
            }
            string text = _messageEntityManager.SelectPersonalisedMessageByKey(UserMessageKeysPandP.NewPinEmailText, person);
            if (string.IsNullOrEmpty(text))
            {
                // Only this built-in text has the PIN substituted here; a stored personalised text
                // is used exactly as returned.
                text = GetDefaultNewPinEmail(person, pin);
            }
            //Send Mail
            Email email = new Email(null, person.Email, subject, text, GetHtmlNewPinEmail(person, pin));
            if (email.Send()) return true;
            ErrorContent = email.Error;
            return false;
        }

        private string GetHtmlNewPinEmail(PeoplePerson person, string pin)
        {
            string html = _messageEntityManager.SelectPersonalisedTemplateMessageByKey(UserMessageKeysPandP.NewPinEmailHTML, person);
            if (!string.IsNullOrEmpty(html))
            {
                // Every "{PIN}" in the template is replaced; an empty or null template is returned
                // unchanged.
                html = html.Replace("{PIN}", pin);
            }
            return html;
        }

        private static string GetDefaultNewPinEmail(PeoplePerson person, string pin)
        {
            string domainName = ConfigurationManager.AppSettings["Domain_Name"];
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Dear {Person.Name} {Person.Surname},").AppendLine();
            sb.AppendLine("A new PIN was requested for your account. If you did not request it then please contact us immediately.").AppendLine();
            sb.AppendLine("Your new PIN is: {PIN}").AppendLine();
            sb.AppendLine("Thank you for using our site.").AppendLine();
            sb.AppendLine("Kind Regards,").AppendLine();
            sb.AppendLine("The {Website.Name} team.");
            // The placeholders are filled after the text is built; a null value removes its
            // placeholder, because StringBuilder.Replace treats a null replacement as empty.
            sb.Replace("{Person.Name}", person.Name);
            sb.Replace("{Person.Surname}", person.Surname);
            sb.Replace("{PIN}", pin);
            sb.Replace("{Website.Name}", domainName);
            return sb.ToString();
        }
    }
}
