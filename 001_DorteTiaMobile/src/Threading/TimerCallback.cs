using System.Threading;

namespace DorteTia.Mobile.Threading
{
    /// <summary>
    /// Delegate type that takes a single state object and returns nothing.
    /// </summary>
    public delegate void TimerCallback(object state);
}
