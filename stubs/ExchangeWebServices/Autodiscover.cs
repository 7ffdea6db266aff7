// Stand-in for the EWS Managed API's Autodiscover namespace (Microsoft.Exchange.WebServices.Autodiscover):
// only the callback type that ExchangeService.AutodiscoverUrl takes.
namespace Microsoft.Exchange.WebServices.Autodiscover
{
    /// <summary>
    /// Asked whether autodiscover may follow a redirection to the given URL.
    /// </summary>
    public delegate bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl);
}
