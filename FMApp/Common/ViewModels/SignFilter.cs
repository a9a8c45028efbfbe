/*
 * Decides which SignPosition items pass a free-text search and builds a readable title for the
 * active filter. Each item is wrapped in a FilterItem that holds its name and detail, and the
 * search text is matched against those two fields. A null or empty search text lets every item
 * through. ObjectType is used only for the title and the UI, not for the matching.
 */
using Common.Interfaces;
using Common.Models;
using Common.ViewModels;
using FM.Common.Caching;
using FM.Service;
using FM.Common.Helpers;
using Common.Utilities;

namespace FMApp.Common.ViewModels
{
    public class SignFilter : IItemFilter<SignPosition>, IFilter
    {
        public string SearchText { get; set; }

        public bool IncludeItem(SignPosition item)
        {
            var filterItem = new FilterItem(item);
            return IncludeItem(filterItem);
        }

        bool IncludeItem(FilterItem item)
        {
            return HasSearchString(item);
        }

        bool HasSearchString(FilterItem item)
        {
            // The check returns early on empty text, so ContainsWords is never called without a
            // search; only Title and IdentificationField take part in the match.
            return string.IsNullOrEmpty(SearchText) || CalbedexUtil.ContainsWords(SearchText, item.Title, item.IdentificationField);
        }

       
        public bool IsFiltering(bool excludeFolder=false)
        {           
            return !string.IsNullOrEmpty(SearchText);
        }

        public SortType GetSortOrder()
        {
            return SortType.Alphabetical;
        }

        IItemFilter<SignPosition> IItemFilter<SignPosition>.Clone()
        {
            return new SignFilter() { SearchText = SearchText };
        }

        public bool ShowButton()
        {

            if (!string.IsNullOrEmpty(SearchText))
                return false;

            return true;
        }

        /// <summary>
        /// With search text lamp, the result is the type name, then the translated word for
        /// containing, then 'lamp'; with no text it is the type name alone.
        /// </summary>
        public override string ToString()
        {
            var title = ObjectTypeHelper.GetStringForType(ObjectType);

            if (!string.IsNullOrEmpty(SearchText))
            {
                title += $" {L.T("containing")} '{SearchText}'";
            }

            return title;
        }

        public CalbedexFmObjectTypeEnum ObjectType { get; set; } = UserCache.Instance.Settings.HasPreventiveMaintenanceAccess?CalbedexFmObjectTypeEnum.PreventiveMaintenance: CalbedexFmObjectTypeEnum.LightingArmatureItemType;

        private class FilterItem
        {
            public int ContractID;
            public int TypeID;
            public string Title;
            public string IdentificationField;
            public string ZoneName;
            public int? BuildingBaseID;

            public FilterItem(SignPosition item)
            {
                TypeID = (int)item.ObjectType;
                Title = item.Name;
                IdentificationField = item.Detail;

            }
        }



    }
}
