/*
 * Static settings and helpers used during development. ReplaceDevUrl swaps one fixed local host
 * and port in a service URL for a different host, chosen by a dev customer id. ReplaceCustomerName
 * and the one-argument ReplaceDevUrl both accept only the short ids npt and ps.
 */
using System;

namespace FM.Service
{
    public class DevelopmentTools
    {

        /// <summary>
        /// These fields start as empty strings. With CustomerID left empty, the one-argument
        /// ReplaceDevUrl returns its input unchanged.
        /// </summary>
        public static string CustomerID = ""; 
        public static string Email = "";
        public static string Password = "";
		public static string HelpDeskEmail = "";
		public static string HelpDeskName = "";
		public static string HelpDeskPhone = "";
		public static string HelpDeskRegion = "";

        /// <summary>
        /// Only the ids dev_npt and dev_ps rewrite the URL, and only where it contains the fixed
        /// local host and port. Any other id, or a URL without that text, comes back as it was
        /// passed.
        /// </summary>
        public static string ReplaceDevUrl(string serviceUrl, string customerId)
        {
            String url = serviceUrl;

            switch(customerId)
            {
                case "dev_npt":
                    url = url.Replace("localhost:51856", "192.168.11.25:45455");
                    break;
                case "dev_ps":
                    url = url.Replace("localhost:51856", "192.168.1.126:45455");
                    break;
            }
            return url;
        }

        /// <summary>
        /// Reads the static CustomerID rather than a parameter. For example, CustomerID "npt"
        /// delegates with "dev_npt"; any other value leaves url untouched.
        /// </summary>
        public static string ReplaceDevUrl(string serviceUrl)
        {
            String url = serviceUrl;

            switch(CustomerID)
            {
                case "npt":
                    url = ReplaceDevUrl(serviceUrl, "dev_npt");
                    break;
                case "ps":
                    url = ReplaceDevUrl(serviceUrl, "dev_ps");
                    break;
            }
            return url;
        }

        /// <summary>
        /// Adds the dev_ prefix only for npt and ps, so "ps" becomes "dev_ps" and "x" stays "x".
        /// </summary>
        public static string ReplaceCustomerName(string customerId)
        {
            switch(customerId)
            {
                case "npt":
                case "ps":
                    return "dev_" + customerId;
            }
            return customerId;
        }


    }
}
