// Stand-in for the framework the library is built on: the site's sign-in controller (a plain
// stand-in: the member signed in by forms authentication, under the person's ID) and its mailer,
// which delivers as the site's system.net/mailSettings/smtp section says.
using System;
using System.Configuration;
using System.IO;
using System.Net.Configuration;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Web;
using FenviTec.Publisher.Data.DataEntities;
using FenviTec.Publisher.Data.DataManagers;

namespace FenviTec.Publisher.WebUI.Controllers
{
    public class Authentication
    {
        /// <summary>
        /// The signed-in member's ID, 0 when none.
        /// </summary>
        public int GetPersonId()
        {
            int personId;
            HttpContext context = HttpContext.Current;
            if (context == null || context.User == null || !context.User.Identity.IsAuthenticated || !int.TryParse(context.User.Identity.Name, out personId))
            {
                return 0;
            }
            return personId;
        }

        /// <summary>
        /// Makes and stores a new four-digit PIN for the person and returns it in plain text; null
        /// when it could not be stored.
        /// </summary>
        public string GetNewPin(PeoplePerson person)
        {
            byte[] random = new byte[4];
            using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
            {
                generator.GetBytes(random);
            }
            string pin = (BitConverter.ToUInt32(random, 0) % 10000).ToString("0000");
            EmPeople personManager = new EmPeople { Child = person };
            return personManager.SetPin(pin) ? pin : null;
        }

        /// <summary>
        /// Refreshes what the sign-in knows of the person; returns the person's ID, 0 when none.
        /// </summary>
        public int UpdatePersonInfo(int personId)
        {
            return new EmPeople().SelectPersonById(personId).ID;
        }
    }

    public class Email
    {
        private readonly string _from;
        private readonly string _to;
        private readonly string _subject;
        private readonly string _text;
        private readonly string _html;

        /// <param name="from">The sender; null for the configured one.</param>
        /// <param name="html">The HTML body; null or empty for text only.</param>
        public Email(string from, string to, string subject, string text, string html)
        {
            _from = from;
            _to = to;
            _subject = subject;
            _text = text;
            _html = html;
        }

        public string Error { get; private set; }

        public bool Send()
        {
            try
            {
                SmtpSection settings = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
                using (MailMessage message = new MailMessage(_from ?? settings.From, _to, _subject, _text))
                using (SmtpClient client = new SmtpClient { DeliveryMethod = settings.DeliveryMethod })
                {
                    if (!string.IsNullOrEmpty(_html))
                    {
                        message.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(_html, null, "text/html"));
                    }
                    if (settings.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                    {
                        client.PickupDirectoryLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, settings.SpecifiedPickupDirectory.PickupDirectoryLocation);
                        Directory.CreateDirectory(client.PickupDirectoryLocation);
                    }
                    client.Send(message);
                }
                return true;
            }
            catch (Exception exception)
            {
                Error = exception.Message;
                return false;
            }
        }
    }
}
