/*
 * Flags of fleet modes, where RealtimeTracking (3) includes the HistoryTracking bit (1).
 */
using System;
using Alrifen.Mobile.SignalR;

namespace MideTec.Views
{
    #region Mode
    [FlagsAttribute]
    public enum FleetMode
    {
        Default = 0,
        HistoryTracking = 1,
        RealtimeTracking = 3
    }
    #endregion
}
