/*
 * Pairs a service report with its building as cached data, and tags each cache entry with an
 * object type and master ID.
 */
using Xamarin.Forms;
using Common;
using Common.Caching;
using FM.Service;

namespace FM.Common.Caching
{
	class BuildingReportData
	{
		public FM.Service.ViewReport Report { get; set; }
		public Building Building { get; set; }
	}

	class BuildingReportEntry : CacheEntry<BuildingReportData>
	{
		public int ObjectType { get; set; }
		public int MasterID { get; set; }
	}
}
