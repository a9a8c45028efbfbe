using System.Reflection;

namespace FM.Service
{
    [Obfuscation( ApplyToMembers = true, Feature = "renaming", Exclude = true )]
    public class ResponsePMReport
    {
        /// <summary>
        /// Report view for one object. WorkOrderMobile and TicketMobile may each be null when
        /// nothing is associated.
        /// </summary>
        public int MasterID { get; set; }
        public CalbedexFmObjectTypeEnum ObjectType { get; set; }
        public ViewReport Report { get; set; }
        public WorkOrderMobile WorkOrderMobile { get; set; }            // Work order that is associated with a PM report
        public TicketMobile TicketMobile { get; set; }            // Ticket that is associated with a PM report
    }
}
