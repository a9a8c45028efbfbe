/*
 * Sources an app link can come from, numbered 0 to 4 implicitly.
 */
using System.Web;
using Common;

namespace FM.Common
{
    public enum AppLinkOrigin
    {
        AppLink,
        PushNotification,
        Share,
        InternalAppLink,
        LocalNotification
    }
}
