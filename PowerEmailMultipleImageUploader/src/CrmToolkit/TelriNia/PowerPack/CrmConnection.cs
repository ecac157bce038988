using System;
using System.Windows.Browser;

namespace TelriNia.Xrm.PowerPack
{
    /// <summary>
    /// Resolves the CRM server URL from the scripts of the hosting page.
    /// </summary>
    public class CrmConnection
    {
        /// <summary>
        /// The organisation's OData endpoint: the server URL of the CRM page context plus /XRMServices/2011/OrganizationData.svc
        /// </summary>
        public static string GetJSorRestUrl()
        {
            return GetServerUrl() + "/XRMServices/2011/OrganizationData.svc";
        }

        private static string GetServerUrl()
        {
            ScriptObject context;
            ScriptObject xrm = (ScriptObject)HtmlPage.Window.GetProperty("Xrm");
            // Without Xrm, the page itself must define GetGlobalContext, or the Invoke call fails.
            if (xrm != null)
            {
                // on a CRM form
                context = (ScriptObject)((ScriptObject)xrm.GetProperty("Page")).GetProperty("context");
            }
            else
            {
                // in a web resource page that loads ClientGlobalContext.js.aspx
                context = (ScriptObject)HtmlPage.Window.Invoke("GetGlobalContext");
            }

            string serverUrl = (string)context.Invoke("getServerUrl");
            // The trailing slash is dropped so appended paths get a single separator:
            // "server/org/" becomes "server/org".
            return serverUrl.TrimEnd('/');
        }
    }
}
