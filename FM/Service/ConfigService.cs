using RalsaRo.Xml;
using FM.Service;
using System;
using System.Linq;
using System.Threading.Tasks;
using Common.Models;

namespace FM.Service
{
	public class ConfigService : ConfigServiceClient
	{		
		#region Instance Service URL
		public static string ServiceUrl { get {
				var id = WS.CustomerID;

				// "dev_" and "debug_" match anywhere in the ID, so "x_dev_1" also picks the dev
				// URL. The other names must match exactly.
				if (id == "dev" || id.Contains("dev_") || id.Contains("debug_") || id == "hotfixfm" || id=="dev2016" || id  == "regression")
				{
					return ServerSetting.Apply("https://dev.accounts.example/accountservice/configservice.aspx");
				}
				else 
                    return ServerSetting.Apply("https://accounts.example/ConfigService.aspx");
			}}
		#endregion Instance Service URL

		#region Instance
		/// <summary>
		/// Each access builds a new client, and nothing is shared.
		/// </summary>
		public static ConfigService Instance { get { return new ConfigService(); } }
		#endregion Instance

		public ConfigService()
			: base(ServiceUrl)
		{
		}

		#region Logic
		public static string GetCustomerIDOrCustomerAlias(string customerID, string customerAlias)
		{
			// Any ID containing "aws_", for example "eu_aws_1", returns the alias.
			return customerID.Contains("aws_") ? customerAlias : customerID;
		}

		// The config of the current customer, or null when there is none or the service can't be reached (offline start).
		public async Task<Config> GetConfig()
		{
			try
			{
				return await GetConfigForCustomerIdAsync(UserData.CustomerID);
			}
			catch (Exception)
			{
				return null;
			}
		}

		// The customer's instance answers on its own service URL: the app sends its mobile, BIM and ID calls there from now on.
		public void ApplyConfig(Config config)
		{
			UserData.CustomerID = config.CustomerId;
			UserData.CustomerAlias = config.CustomerAlias;
			UserData.CustomerName = config.Name;
			UserData.EndPoint = config.ServiceUrl.TrimEnd('/') + "/Mobile/MobileService.aspx";
			UserData.SaveSettings();

			WS.EndPoint = UserData.EndPoint;
			WS.IDEndpoint = config.DaluxIDServiceBaseUrl;
		}
		#endregion Logic
	}
}
