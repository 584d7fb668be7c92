namespace MideTec.Views
{
    /// <summary>
    /// How urgent a vehicle's maintenances are, most urgent highest.
    /// </summary>
    public enum ViewState
    {
        VIOLET = 1,
        RED = 2
    }
}
