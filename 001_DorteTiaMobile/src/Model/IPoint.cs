using System;

namespace DorteTia.Mobile.Model
{
    /// <summary>
    /// Interface for point-like things.
    /// </summary>
    public interface IPoint
    {
        /// <summary>
        /// ClusteringManager reads X as latitude and Y as longitude.
        /// </summary>
        Double X { get; set; }
        Double Y { get; set; }
    }
}
