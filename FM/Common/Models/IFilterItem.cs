/*
 * Item identified by a master ID and an object type, with a comparison on the ID.
 */
using Service = FM.Service;

namespace FM.Common.Models
{
    public interface IFilterItem
    {
        int MasterID { get; set; }
        Service.CalbedexFmObjectTypeEnum ObjectType { get; set; }

        bool CompareMasterID(object obj);
    }
}
