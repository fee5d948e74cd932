using System;

namespace GarriTec.Net
{
    /// <summary>A neighbour's plot as the player sees it while visiting.</summary>
    [Serializable]
    public class PlotInfo
    {
        /// <summary>
        /// Field names match the server's JSON keys, so renaming one leaves it at its default on
        /// load.
        /// </summary>
        public int id;
        public string name;
        public bool online;
        public bool focus;
        public bool near;
        public bool bot;
    }
}
