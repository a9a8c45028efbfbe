/*
 * Client for a remote command service. Every call builds a named command that carries a version,
 * the session token and the site-rights ID, and sends it through the base client. The typed result
 * is read from the "Value" of the reply's "Response" element. The room query by level returns its
 * result through a pair of delegates, and the other queries are awaitable and return the
 * deserialized object.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FM.Service;

namespace BIMProxy
{
	#region ProxyClient
	public class ProxyClient : RalsaRo.RPC.BaseClient
	{
		/// <summary>
		/// Sent as the version of every command built by NewCommand.
		/// </summary>
		protected int _version = 1;
		protected string _token;
		protected int _siteRightsID;
		public ProxyClient(string token, int siteRightsID, string serviceurl) 
			: base(serviceurl)
		{
			_token = token;
			_siteRightsID = siteRightsID;
        }
        
		/// <summary>
		/// Every command starts here, so the token and site-rights ID given to the constructor
		/// travel with each request; callers add only their own arguments.
		/// </summary>
		protected RalsaRo.RPC.BaseClient.CommandBuilder NewCommand(string name)
		{
			return new RalsaRo.RPC.BaseClient.CommandBuilder(name, _version).AddArgumentSimple("token", _token).AddArgumentSimple("siteRightsID", _siteRightsID);
        }
					
		public void BeginRoomGetForLevel(int levelID, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<ResponseRoom> callback)
		{
			 BeginSendCommandBoxed<ResponseRoom>(NewCommand("RoomGetForLevel").AddArgumentSimple("levelID", levelID), errorhandler, callback); 
		}

        async public Task<ViewBuilding> BuildingGetByBaseIDAsync(int baseID, bool includeModels)
		{
			var data = await SendCommandXmlAsync(NewCommand("BuildingGetByBaseID").AddArgumentSimple("baseID", baseID).AddArgumentSimple("includeModels", includeModels));
			// Each query below reads its reply the same way: the type to build, the member name
			// "Value", the serializer's DBNull value, the reply XML and the root name "Response".
			return (ViewBuilding)serializer.GetValue(typeof(ViewBuilding), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        async public Task<List<ViewElementFilter>> ElementFilterGetForBuildingAsync(int buildingID)
		{
			var data = await SendCommandXmlAsync(NewCommand("ElementFilterGetForBuilding").AddArgumentSimple("buildingID", buildingID));
			return (List<ViewElementFilter>)serializer.GetValue(typeof(List<ViewElementFilter>), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        async public Task<List<BIMElement>> ElementGetForBuildingAsync(int buildingID)
		{
			var data = await SendCommandXmlAsync(NewCommand("ElementGetForBuilding").AddArgumentSimple("buildingID", buildingID));
			return (List<BIMElement>)serializer.GetValue(typeof(List<BIMElement>), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        async public Task<List<ViewLevel>> LevelGetForBuildingAsync(int buildingID, bool includeHidden)
		{
			var data = await SendCommandXmlAsync(NewCommand("LevelGetForBuilding").AddArgumentSimple("buildingID", buildingID).AddArgumentSimple("includeHidden", includeHidden));
			return (List<ViewLevel>)serializer.GetValue(typeof(List<ViewLevel>), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// Finds rooms by a level's external ID and a room number within one building; the
        /// ResponseRoom also carries the room-to-site transform.
        /// </summary>
        async public Task<ResponseRoom> RoomGetForBuildingAsync(int buildingID, string levelExternalID, string roomNumber)
		{
			var data = await SendCommandXmlAsync(NewCommand("RoomGetForBuilding").AddArgumentSimple("buildingID", buildingID).AddArgumentSimple("levelExternalID", levelExternalID).AddArgumentSimple("roomNumber", roomNumber));
			return (ResponseRoom)serializer.GetValue(typeof(ResponseRoom), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}
    }
	#endregion
}
