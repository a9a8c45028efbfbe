/*
 * Synchronization action that sends a room update, using the room's MasterID as the action's
 * object ID.
 */
using Service = FM.Service;
using Common.Caching.Synchronization;
using System.Runtime.Serialization.Json;
using Common;
using Common.Caching;

namespace FM.Assets.Caching
{
    public class RoomAction: SyncAction<Service.RoomMobile>
    {
        public RoomAction()
        {
        }

        /// <summary>
        /// Throws on a null room, since MasterID is read.
        /// </summary>
        public RoomAction(Service.RoomMobile room)
        {
            Data = room;

            ObjectID = room.MasterID;
        }

        /// <summary>
        /// Tries the custom service first. Only if that call fails is Data resent through WS.S, and
        /// failure is reported only when both calls fail.
        /// </summary>
        public override void Process()
        {
            Service.WS.GetCustomService(Auth).BeginUpdateRoom(Data, (_, __) =>
            {
                Service.WS.S.BeginUpdateRoom(Data, (error, xml) =>
                {
                    DispatchProcessFailedEvent(error);
                }, result =>
                {
                    DispatchProcessSucceededEvent();
                });
            }, _ =>
            {
                DispatchProcessSucceededEvent();
            });
        }
    }
}
