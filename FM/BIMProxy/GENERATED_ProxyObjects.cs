/*
 * Data shapes for the command service's replies, which ProxyClient hands to its XML serializer to
 * fill through public get/set properties. Each type is marked so that renaming tools leave its
 * member names unchanged. A building holds models, models hold fragments, and a room reply holds
 * rooms plus one transform.
 */
using System.Collections.Generic;
using System.Reflection;
using FM.Service;

namespace BIMProxy
{
		#region BuildingStatusEnum
		/// <summary>
		/// Declares no named values.
		/// </summary>
		[Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
		public enum BuildingStatusEnum 
		{
		}
		#endregion BuildingStatusEnum
		#region ResponseRoom
		// The rooms of a level or building, in room coordinates
		[Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
		public class ResponseRoom 
		{
			public List<ViewRoom> Rooms { get;set;}			
			// Maps room coordinates to site coordinates
			public ViewUVTransformation Room2Site { get;set;}
		}
		#endregion ResponseRoom
		#region ViewBuilding
		[Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
		public class ViewBuilding 
		{
			public int ID { get;set;}
			public List<ViewBuildingModel> Models { get;set;}
		}
		#endregion ViewBuilding
		#region ViewBuildingModel
		[Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
		public class ViewBuildingModel 
		{
			public List<ViewFragment> Fragments { get;set;}
		}
		#endregion ViewBuildingModel
		#region ViewElementFilter
		[Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
		public class ViewElementFilter 
		{
			public int ID { get;set;}			
			public string Name { get;set;}			
			public byte[] Icon { get;set;}
		}
		#endregion ViewElementFilter
		#region ViewFragment
		// A part of a building model; drawings name the fragment they were cut from
		[Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
		public class ViewFragment 
		{
			public int ID { get;set;}
		}
		#endregion ViewFragment
		#region ViewLevel
		[Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
		public class ViewLevel 
		{
			public int ID { get;set;}			
			/// <summary>
			/// Has the same name as the levelExternalID argument of RoomGetForBuildingAsync.
			/// </summary>
			public string ExternalID { get;set;}			
			/// <summary>
			/// Nullable, so a level may arrive without an elevation, and readers must handle null.
			/// </summary>
			public double? Elevation { get;set;}
		}
		#endregion ViewLevel
		#region ViewRoom
		[Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
		public class ViewRoom 
		{
			// <mesh coords="x y x y ..." indices="i j k ..."/>
			public string Triangles { get;set;}
		}
		#endregion ViewRoom
}
