/*
 * Maps object type values to localized group labels through L.T, folding several types into one
 * label; for example, both help desk types and periodical inspections become "Tickets". Types not
 * listed get an empty string, which is not translated.
 */
using Common.Utilities;
using FM.Service;

namespace FM.Common.Helpers
{
	public class ObjectTypeHelper
	{
		public static string GetStringForType(CalbedexFmObjectTypeEnum type)
		{
			switch (type)
			{
				case CalbedexFmObjectTypeEnum.OAM_HelpDeskEntry :
				case CalbedexFmObjectTypeEnum.HelpDeskEntry :
				case CalbedexFmObjectTypeEnum.PeriodicalInspection :
					return L.T("Tickets");
				case CalbedexFmObjectTypeEnum.OAM_WorkOrder :
					return L.T("Work orders");
				case CalbedexFmObjectTypeEnum.BP_BuildingPart :
				case CalbedexFmObjectTypeEnum.Asset :
				case CalbedexFmObjectTypeEnum.AssetOne :
					return L.T("Assets");
				case CalbedexFmObjectTypeEnum.Building :
					return L.T("Buildings");
				case CalbedexFmObjectTypeEnum.Lot :
					return L.T("Lots");
				default :
					return "";
			}
		}
	}
}
