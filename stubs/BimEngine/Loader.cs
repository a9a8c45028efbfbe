// Stands in for Common.BimEngine.Loader, the engine's model loader: the model data of a building (LoadedModelData), the
// check whether a building's model is stored on the device, and the element names of its Lucene index
// (LuceneElementBase). A building's model counts as stored once the app's model download has written its element index into
// the app's store (Models/<id>/Elements/elements.txt in the files folder, Device.PlatformServices.GetUserStoreForApplication).
// The element index stands in as the text file the app's model download writes into the elements folder (elements.txt:
// an element's id, unique id and name a line, tab-separated); without it an element's name is unknown (null).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BimServer.Rendering;
using RalsaRo.Geometry3D;
using RalsaRo.RPC;
using Xamarin.Forms;

namespace Common.BimEngine.Loader
{
	public class LoadedModelData
	{
		public List<SlimNode> Nodes { get; set; } = new List<SlimNode>();

		public int MaxID { get; set; }

		public string ElementsDirName { get; set; }

		public Double3 RenderOffset { get; set; }
	}

	public static class Loader
	{
		public static bool IsReady(BaseClient bim, int bimBuildingBaseID, Action updateAvailable = null) =>
			Device.PlatformServices.GetUserStoreForApplication().GetFileExistsAsync(Path.Combine("Models", bimBuildingBaseID.ToString(), "Elements", "elements.txt")).Result;

		public static void RequestAbort(int bimBuildingBaseID)
		{
		}
	}

	public static class LuceneElementBase
	{
		public static (string Name, string UniqueID) GetBimElementName(string elementsDirName, int elementID, Action<Exception> reportError)
		{
			try
			{
				var index = Path.Combine(elementsDirName, "elements.txt");
				var element = File.Exists(index) ? File.ReadLines(index).Select(l => l.Split('\t')).FirstOrDefault(x => x[0] == elementID.ToString()) : null;
				return element == null ? (null, null) : (element[2], element[1]);
			}
			catch (Exception e)
			{
				reportError?.Invoke(e);
				return (null, null);
			}
		}
	}
}
