using System.Collections.Generic;

namespace LibNotifier
{
    /// <summary>
    /// The observed side of the observer pattern: keeps its observers and hands each notice to
    /// every one of them.
    /// </summary>
    public class Subject
    {
        private readonly List<IObserver> observers = new List<IObserver>();

        public void Attach(IObserver observer)
        {
            lock (observers)
            {
                if (observer != null && !observers.Contains(observer))
                {
                    observers.Add(observer);
                }
            }
        }

        public void Detach(IObserver observer)
        {
            lock (observers) { observers.Remove(observer); }
        }

        public void DetachAll()
        {
            lock (observers) { observers.Clear(); }
        }

        public void Notify(object obj)
        {
            IObserver[] current;
            lock (observers) { current = observers.ToArray(); }
            foreach (IObserver observer in current)
            {
                observer.Update(obj);
            }
        }
    }
}
