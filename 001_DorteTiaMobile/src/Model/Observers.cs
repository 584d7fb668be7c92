using System;
using System.Collections.Generic;
using System.Linq;

namespace DorteTia.Mobile.Model
{
    /// <summary>
    /// A list of delegates that are all invoked, in order of registration, with the same arguments,
    /// each given as many of them as it takes.
    /// </summary>
    public class Observers
    {
        private readonly List<Delegate> _observers = new List<Delegate>();

        public void Register(Delegate observer)
        {
            lock (_observers)
                _observers.Add(observer);
        }

        public void Unregister(Delegate observer)
        {
            lock (_observers)
                _observers.Remove(observer);
        }

        public void Notify(params object[] args)
        {
            Delegate[] observers;
            lock (_observers)
                observers = _observers.ToArray();
            foreach (var observer in observers)
                observer.DynamicInvoke(args.Take(observer.GetType().GetMethod("Invoke").GetParameters().Length).ToArray());
        }
    }
}
