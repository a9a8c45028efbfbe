/*
 * Forms a tree of drawing entries, where each item has building and drawing IDs, a drawing view, a
 * type, header and label text, elevation, a level ID and child items of the same type.
 */
namespace FM.Service
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;

	[Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class DrawingHierarchyItem
	{
		#region Properties

		public int BuildingBaseID { get; set; }

		public int DrawingID { get; set; }

		public ViewDrawing Drawing { get; set; }

		public DrawingHierarchyTypeEnum Type { get; set; }

		public string Header { get; set; }

		public string Label { get; set; }

		/// <summary>
		/// Children holds the same type, so walking the tree is recursive; null and empty both
		/// leave no children to visit.
		/// </summary>
		public List<DrawingHierarchyItem> Children { get; set; }

		/// <summary>
		/// Nullable, so null means no default drawing rather than ID zero.
		/// </summary>
		public int? DefaultDrawingID { get; set; }

		public double? Elevation { get; set; }

		public string LevelExternalID { get; set; }

		#endregion
	}
}
