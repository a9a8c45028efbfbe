// Stands in for Common.BimEngine's Engine and ElementFilter: which model elements are hidden (peeled) and which one is
// marked (selected), by element id, and which view filter is applied. The filter's element list would come from the
// downloaded model files; there are none here, so applying a filter only records its id.
using System;
using System.Collections.Generic;

namespace Common.BimEngine
{
	public class Engine
	{
		public ElementFilter Filter { get; internal set; }
	}

	public class ElementFilter
	{
		readonly HashSet<int> hidden = new HashSet<int>();

		public ElementFilter(Engine engine)
		{
			engine.Filter = this;
		}

		public int FilterID { get; private set; }

		public int Marked { get; private set; }

		public IReadOnlyCollection<int> Hidden => hidden;

		public void Reset(int maxID)
		{
			FilterID = 0;
			Marked = 0;
			hidden.Clear();
		}

		public void SetFromFile(int bimBuildingBaseID, int filterID, Action comleted = null)
		{
			FilterID = filterID;
			hidden.Clear();
			comleted?.Invoke();
		}

		public void SetMarked(int element)
		{
			Marked = element;
		}

		public void AddHidden(int element)
		{
			hidden.Add(element);
		}
	}
}
