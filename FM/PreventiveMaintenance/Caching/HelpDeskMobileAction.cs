/*
 * Help-desk action codes 0 to 3 set explicitly, with CreateRequest following implicitly as 4.
 */
using Service = FM.Service;
using Common.Caching.Synchronization;
using System.Runtime.Serialization.Json;
using Common;
using Common.Caching;

namespace FM.PreventiveMaintenance.Caching
{
    public enum HelpDeskMobileAction
    {
        Unknown = 0,
        Edit = 1,
		Start = 2,
		Delete = 3,
		CreateRequest,
    }
}
