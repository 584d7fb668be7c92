using DorteTia.Mobile.Threading;

namespace DorteTia.Mobile.Model
{
    /// <summary>
    /// Command that runs with a sender and typed arguments, which must derive from CommandArgs.
    /// </summary>
    public interface ICommand<T> : ICommand where T : CommandArgs
    {
        void Execute(object sender, T args);
    }
}
