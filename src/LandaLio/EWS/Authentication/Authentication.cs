/*
 * Builds Exchange Web Services connections for the user in an IUserData, either as that user or
 * impersonating another mailbox by SMTP address. Both methods optionally attach a trace listener
 * with every trace flag, then set the endpoint: without a stored URL they run Autodiscover on the
 * email address, accepting only https redirections, and write the found URL back into the user
 * data so later connections skip discovery.
 */
using System;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Exchange.WebServices.Autodiscover;
using System.Net;

namespace LandaLio.Authentication
{
    class Authentication
    {
        /// <summary>
        /// Runs once, before any static member is first used, so CertificationCallback.Initialize
        /// completes before the first connection.
        /// </summary>
        static Authentication()
        {
            CertificationCallback.Initialize();
        }

        private static bool RedirectionUrlValidationCallback(String redirectionUrl)
        {
            bool result = false;

            Uri redirectionUri = new Uri(redirectionUrl);

            if (redirectionUri.Scheme == "https")
            {
                result = true;
            }

            return result;
        }

        public static ExchangeService ConnectToService(IUserData userData, ITraceListener listener)
        {
            try
            {
                ExchangeService service = new ExchangeService();
                if (listener != null)
                {
                    service.TraceListener = listener;
                    service.TraceFlags = TraceFlags.All;
                    service.TraceEnabled = true;
                }

                // UseDefault sends the current Windows credentials; otherwise the three stored
                // fields form the NetworkCredential.
                if (userData.UseDefault == true)
                    service.UseDefaultCredentials = true;
                else
                    service.Credentials = new NetworkCredential(userData.UserName, userData.RawPassword, userData.Domain);

                if (userData.AutodiscoverUrl == null || userData.AutodiscoverUrl.OriginalString == "")
                {
                    service.AutodiscoverUrl(userData.EmailAddress, RedirectionUrlValidationCallback);

                    userData.AutodiscoverUrl = service.Url;
                   
                }
                else
                    service.Url = userData.AutodiscoverUrl;

                return service;

            }
            catch (Exception)
            {                
                throw;
            }
        }

        public static ExchangeService ConnectToServiceWithImpersonation(IUserData userData, string impersonatedUserSMTPAddress, ITraceListener listener)
        {
            ExchangeService service = new ExchangeService();

            if (listener != null)
            {
                service.TraceListener = listener;
                service.TraceFlags = TraceFlags.All;
                service.TraceEnabled = true;
            }

            service.Credentials = new NetworkCredential(userData.UserName, userData.RawPassword, userData.Domain);


            // Requests then run as the mailbox at this SMTP address; explicit credentials are
            // always used here, whatever UseDefault says.
            ImpersonatedUserId impersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, impersonatedUserSMTPAddress);
            service.ImpersonatedUserId = impersonatedUserId;

            // Only null triggers Autodiscover here; an empty URL is assigned to the service as is.
            if (userData.AutodiscoverUrl == null)
            {
                service.AutodiscoverUrl(userData.EmailAddress, RedirectionUrlValidationCallback);
                userData.AutodiscoverUrl = service.Url;
            }
            else
                service.Url = userData.AutodiscoverUrl;

            return service;
        }
    }
}
