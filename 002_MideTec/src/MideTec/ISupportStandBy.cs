namespace MideTec
{
    /// <summary>
    /// Contract for switching stand-by on or off with one boolean call.
    /// </summary>
    public interface ISupportStandBy
    {
        void EnableStandBy(bool enabled);
    }
}
