// Stands in for Common.BimEngine.Loader, the engine's model loader: the model data of a building (LoadedModelData), the
// check whether a building's model is stored on the device, and the element names of its Lucene index
// (LuceneElementBase). No model is ever stored on this machine, so IsReady answers false and the app offers the download;
// there is no index to read, so element names are unknown (null) and the app asks the server instead.
using System;
using System.Collections.Generic;
using BimServer.Rendering;
using RalsaRo.Geometry3D;
using RalsaRo.RPC;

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
		public static bool IsReady(BaseClient bim, int bimBuildingBaseID, Action updateAvailable = null) => false;

		public static void RequestAbort(int bimBuildingBaseID)
		{
		}
	}

	public static class LuceneElementBase
	{
		public static (string Name, string UniqueID) GetBimElementName(string elementsDirName, int elementID, Action<Exception> reportError) => (null, null);
	}
}
