using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace PumpkinCarving
{
    //what a carving file holds, written and read with XmlSerializer
    public struct CutterData
    {
        public List<CutoutData> cutouts;
        public int pumpkinID;
    }

    public struct CutoutData
    {
        public List<Vector3> points;
        public List<Vector2> uvs;
    }

    //the saved name list, pumpkinFilenames.crv
    public class PumpkinFilenames
    {
        public List<string> filenames;
    }

    public enum CutMode
    {
    }
}
