using RalsaRo.Xml;
using FM.Service;
using System;
using System.Linq;

namespace FM.Service
{
	public class ConfigService : ConfigServiceClient
	{		
		#region Instance Service URL
		public static string ServiceUrl { get {
				var id = WS.CustomerID;

				if (id == "dev" || id.Contains("dev_") || id.Contains("debug_") || id == "hotfixfm" || id=="dev2016" || id  == "regression")
				{
					return "https://dev.accounts.example/accountservice/configservice.aspx";
				}
				else 
                    return "https://accounts.example/ConfigService.aspx";
			}}
		#endregion Instance Service URL

		public ConfigService()
			: base(ServiceUrl)
		{
		}

		#region Logic
		public static string GetCustomerIDOrCustomerAlias(string customerID, string customerAlias)
		{
			return customerID.Contains("aws_") ? customerAlias : customerID;
		}
		#endregion Logic
	}
}
