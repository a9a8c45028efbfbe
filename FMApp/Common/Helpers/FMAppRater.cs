/*
 * Extends the base app rater with a work-order counter that is saved on every increment. The score
 * adds reports opened (capped at 20), report actions and work orders, against a minimum of 50.
 */
using System;
using Common.Utilities;

namespace FMApp.Common.Helpers
{
	public class FMAppRater : AppRater<FMAppRaterData>
	{
		public FMAppRater () : base (new FMAppRaterData ())
		{
		}

		public void WorkOrderCreated () {
			Data.WorkOrdersCreated++;
			Data.Save ();
		}

		public override bool ShouldShowRatingPopup () {
			if (!base.ShouldShowRatingPopup ())
				return false;

			return true;
		}

		protected override int ComputeScore () {
			// E.g. 35 reports opened, 10 actions and 20 work orders score 20 + 10 + 20 = 50.
			return Math.Min (Data.ReportsOpened, 20) + Data.ReportActionsTaken + Data.WorkOrdersCreated;
        }

		protected override int MinimumScore {
			get {
				return 50;
			}
		}
	}

    public class FMAppRaterData : AppRaterData
    {
		public int WorkOrdersCreated { get; set; }
    }
}
