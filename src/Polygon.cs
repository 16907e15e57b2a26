using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace PumpkinCarving
{
    //an outline in the plane (Z zero), closed from the last point back to the first
    public class Polygon
    {
        public List<Vector3> points;

        public Polygon(List<Vector3> p)
        {
            points = p;
        }
    }
}
