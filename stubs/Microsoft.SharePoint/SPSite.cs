// Stand-in for the SharePoint server object model (Microsoft.SharePoint): a site opened from a URL
// in the farm's one web application.
using System;
using System.IO;
using Microsoft.SharePoint.Administration;
namespace Microsoft.SharePoint
{
    public class SPSite : IDisposable
    {
        /// <summary>
        /// A URL outside the web application throws FileNotFoundException, as SharePoint does.
        /// </summary>
        public SPSite(string requestUrl)
        {
            if (!requestUrl.StartsWith(SPWebApplication.Local.Url.AbsoluteUri, StringComparison.OrdinalIgnoreCase))
            {
                throw new FileNotFoundException("The Web application at " + requestUrl + " could not be found.");
            }
        }

        public SPWebApplication WebApplication
        {
            get { return SPWebApplication.Local; }
        }

        public SPFeatureDefinitionCollection FeatureDefinitions
        {
            get { return SPFarm.Local.FeatureDefinitions; }
        }

        public SPWeb OpenWeb()
        {
            return new SPWeb(this);
        }

        /// <summary>
        /// The stand-in holds nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class SPWeb : IDisposable
    {
        internal SPWeb(SPSite site)
        {
            Site = site;
        }

        public SPSite Site { get; private set; }

        public void Dispose()
        {
        }
    }
}
