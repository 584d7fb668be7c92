/*
 * Identifies whether the fleet map (0) or the fleet list (1) made the call.
 */
namespace MideTec.Views
{
    #region MultiSelect
    public enum OriginCaller
    {
        FleetMap = 0,
        FleetList = 1
    }
    #endregion
}
