/*
 * App link kinds with implicit values 0 to 11, so inserting a member renumbers every member after
 * it.
 */
namespace FM.Common
{
    public enum AppLinkTypeEnum
    {
        OpenTask,
        OpenTicket,
        OpenAsset,
        OpenFile,
        OpenPreferences,
        OpenDrawing,
        OpenOutbox,
        OpenAnnouncement,
        OpenChecklist,
        OpenActivity,
        OpenReport,
        WorkOrderCompleted,
    }
}
