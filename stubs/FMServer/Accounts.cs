// Stands in for the Calbedex account services: ConfigService (a customer's instance by id or alias) and AppVersionService
// (the support level of an app version), plus the plain version list the app can GET.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using FM.Service;

namespace FMServer
{
	public class CustomerConfigService
	{
		readonly Store store;
		readonly string baseUrl;

		public CustomerConfigService(Store store, string baseUrl)
		{
			this.store = store;
			this.baseUrl = baseUrl;
		}

		public Config GetConfigForCustomerId(string customerId)
		{
			return ToConfig(store.FindCustomer(customerId), baseUrl);
		}

		public Config GetConfigForCustomerAlias(string customerAlias)
		{
			return ToConfig(store.Customers.FirstOrDefault(c => string.Equals(c.Alias, customerAlias?.Trim(), StringComparison.OrdinalIgnoreCase)), baseUrl);
		}

		// The instance answers on this server under /c/{customer id}; the sign-in service base sits beside it.
		public static Config ToConfig(Customer customer, string baseUrl)
		{
			if (customer == null)
				return null;
			var serviceUrl = baseUrl + "/c/" + customer.Id;
			return new Config
			{
				Name = customer.Name,
				CustomerId = customer.Id,
				CustomerAlias = customer.Alias,
				Domain = new Uri(baseUrl).Host,
				ClientUrl = serviceUrl,
				ServiceUrl = serviceUrl,
				ContainsService = true,
				IdRealm = customer.RealmID,
				CustomLanguage = customer.Language,
				DaluxIDServiceBaseUrl = baseUrl + "/id",
				BinaryStoreServiceUrl = serviceUrl + "/files",
				BimServiceBaseUrl = serviceUrl + "/bim",
				IsAccountOperational = true,
				ModuleRights = customer.Modules.Select(m => new ModuleRight { Module = m, HasAccess = true }).ToList()
			};
		}
	}

	public class VersionService
	{
		readonly Store store;

		public VersionService(Store store)
		{
			this.store = store;
		}

		// Nothing listed for the app: Deprecated (the enum's first level). A listed version has its own level; a newer one than any listed is current, an older one than any listed is
		// unsupported, and one between takes the level of the nearest listed version below it.
		public SupportLevelEnum GetSupportLevelForAppVersion(AppIdentifierEnum appIdentifier, string platform, string versionNumber)
		{
			var listed = store.AppVersions
				.Where(v => v.App == appIdentifier && (v.Platform == "" || string.Equals(v.Platform, platform, StringComparison.OrdinalIgnoreCase)))
				.OrderBy(v => Parse(v.Number), Comparer<int[]>.Create(Compare)).ToList();
			if (!listed.Any())
				return SupportLevelEnum.Deprecated;
			var version = Parse(versionNumber);
			var below = listed.LastOrDefault(v => Compare(Parse(v.Number), version) <= 0);
			if (below == null)
				return SupportLevelEnum.Unsupported;
			if (below == listed.Last() && Compare(Parse(below.Number), version) < 0)
				return SupportLevelEnum.Current;
			return below.Support;
		}

		static int[] Parse(string version)
		{
			return (version ?? "").Split('.').Select(p => int.TryParse(p, out var n) ? n : 0).ToArray();
		}

		static int Compare(int[] a, int[] b)
		{
			for (var i = 0; i < Math.Max(a.Length, b.Length); i++)
			{
				var d = (i < a.Length ? a[i] : 0).CompareTo(i < b.Length ? b[i] : 0);
				if (d != 0)
					return d;
			}
			return 0;
		}

		// GET /fmopgaverversions.xml, the FM app's versions per platform as VersionCheckBase reads them:
		// <versions><version platform="Android" current="{newest current}" minimum="{oldest still supported}"/></versions>
		public static byte[] VersionList(Store store)
		{
			var list = new XElement("versions", store.AppVersions.Where(v => v.App == AppIdentifierEnum.FM).GroupBy(v => v.Platform).Select(g =>
			{
				var versions = g.OrderBy(v => Parse(v.Number), Comparer<int[]>.Create(Compare)).ToList();
				return new XElement("version", new XAttribute("platform", g.Key),
					new XAttribute("current", versions.LastOrDefault(v => v.Support == SupportLevelEnum.Current)?.Number ?? versions.Last().Number),
					new XAttribute("minimum", versions.FirstOrDefault(v => v.Support == SupportLevelEnum.Supported || v.Support == SupportLevelEnum.Current)?.Number ?? ""));
			}));
			return System.Text.Encoding.UTF8.GetBytes(list.ToString());
		}
	}
}
