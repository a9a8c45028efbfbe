/*
 * Organisation object kinds, numbered 0 to 7 in declaration order.
 */
namespace FM.Common.ViewModels
{
    public enum OrganisationObjectType
    {
        Section,
        SectionUser,
        ExternalExecutor,
        ServiceAgreement,
        Account,
        Project,
        Priority,
        WorkOrderPriority
    }
}
