/*
 * Plain data holders: a grid's integer width and height, and two separately initialised lists of
 * points, each point being a position with an X and Y offset.
 */
using System;
using System.Collections.Generic;

namespace RalsaRo.Util {
    public class EPSGGridPoint {
        public Double x;
        public Double y;
        public Double OffsetX;
        public Double OffsetY;
    }

    public class EPSGGrid {
        public Int32 Width;
        public Int32 Height;
        public List<EPSGGridPoint> GridToWSG84 = new List<EPSGGridPoint>();
        public List<EPSGGridPoint> GridFromWSG84 = new List<EPSGGridPoint>();
    }
    
}
