namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
    /// <summary>
    /// Values of VehicleMaintenance.MaintenanceStatus; a completed maintenance is PAST.
    /// </summary>
    public enum MaintenanceStatus
    {
        PAST = 2
    }
}
