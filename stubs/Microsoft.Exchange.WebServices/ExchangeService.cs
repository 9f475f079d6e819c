// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices), which the package registry does not serve:
// the service a caller connects with. Its calls go to the in-process Exchange in ExchangeServer.
using System;
using System.Collections.Generic;
using System.Net;
using Microsoft.Exchange.WebServices.Autodiscover;

namespace Microsoft.Exchange.WebServices.Data
{
    public delegate bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl);

    public interface ITraceListener
    {
        void Trace(string traceType, string traceMessage);
    }

    public class ExchangeService
    {
        private string autodiscoveredMailbox;

        public ExchangeService()
        {
            RequestedServerVersion = ExchangeVersion.Exchange2013_SP1;
        }

        //Sign-in is not rebuilt: the credentials are kept, not checked
        public ICredentials Credentials { get; set; }
        public bool UseDefaultCredentials { get; set; }
        public ITraceListener TraceListener { get; set; }
        public TraceFlags TraceFlags { get; set; }
        public bool TraceEnabled { get; set; }
        public Uri Url { get; set; }
        public ExchangeVersion RequestedServerVersion { get; set; }
        public ImpersonatedUserId ImpersonatedUserId { get; set; }

        //The mailbox the service acts as: the impersonated user's, else the one autodiscover was asked for
        internal string MailboxAddress
        {
            get
            {
                if (Url == null)
                {
                    throw new ServiceLocalException("The Url property on the ExchangeService object must be set.");
                }
                return ImpersonatedUserId != null ? ImpersonatedUserId.Id : autodiscoveredMailbox;
            }
        }

        //Looks up the EWS address of the mailbox, hands it to the callback and connects to it if the callback accepts it
        public void AutodiscoverUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback)
        {
            Uri ewsUrl = new AutodiscoverService().GetEwsUrl(emailAddress);
            // The library calls this callback only on an autodiscover redirect; this stub always
            // calls it, with the EWS address.
            if (!validateRedirectionUrlCallback(ewsUrl.AbsoluteUri))
            {
                throw new AutodiscoverLocalException("The Autodiscover service couldn't be located.");
            }
            Url = ewsUrl;
            autodiscoveredMailbox = emailAddress;
        }

        public FindFoldersResults FindFolders(FolderId parentFolderId, FolderView view)
        {
            return ExchangeServer.FindFolders(this, parentFolderId, null, view);
        }

        public FindFoldersResults FindFolders(FolderId parentFolderId, SearchFilter searchFilter, FolderView view)
        {
            return ExchangeServer.FindFolders(this, parentFolderId, searchFilter, view);
        }

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, ItemView view)
        {
            return ExchangeServer.FindItems(this, parentFolderId, null, view);
        }

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, SearchFilter searchFilter, ItemView view)
        {
            return ExchangeServer.FindItems(this, parentFolderId, searchFilter, view);
        }

        /// <summary>
        /// Unlike the library, this stub ignores the last two arguments.
        /// </summary>
        public ServiceResponseCollection<ServiceResponse> DeleteItems(IEnumerable<ItemId> itemIds, DeleteMode deleteMode, SendCancellationsMode? sendCancellationsMode, AffectedTaskOccurrence? affectedTaskOccurrences)
        {
            List<ServiceResponse> responses = new List<ServiceResponse>();
            foreach (ItemId id in itemIds)
            {
                try
                {
                    ExchangeServer.DeleteItem(id, deleteMode);
                    responses.Add(new ServiceResponse(null));
                }
                catch (ServiceResponseException e)
                {
                    responses.Add(new ServiceResponse(e.Message));
                }
            }
            return new ServiceResponseCollection<ServiceResponse>(responses);
        }

        /// <summary>
        /// Unlike the library, this stub ignores searchScope and returnContactDetails.
        /// </summary>
        public NameResolutionCollection ResolveName(string nameToResolve, ResolveNameSearchLocation searchScope, bool returnContactDetails)
        {
            return ExchangeServer.ResolveName(this, nameToResolve);
        }
    }
}

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    using Microsoft.Exchange.WebServices.Data;

    //Autodiscover of the in-process Exchange: every mailbox is served by the EWS endpoint on this machine
    public sealed class AutodiscoverService
    {
        public Uri GetEwsUrl(string emailAddress)
        {
            int at = emailAddress == null ? -1 : emailAddress.IndexOf('@');
            if (at < 1 || at == emailAddress.Length - 1)
            {
                throw new AutodiscoverLocalException("The e-mail address " + emailAddress + " has no domain to discover.");
            }
            return new Uri("https://localhost/EWS/Exchange.asmx");
        }
    }
}
