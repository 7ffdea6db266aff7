using System;
using System.Collections.Generic;
using System.Threading;
using LibNotifier;
using Xunit;

// WelletraSystem and its controller are shared by the whole process: one command at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welletra.Tests
{
    /// <summary>
    /// An observer as the client writes one: keeps what Update receives and waits for
    /// notifyComplete.
    /// </summary>
    public class TestObserver : IObserver, IProgress
    {
        private readonly ManualResetEventSlim done = new ManualResetEventSlim();
        public readonly List<object> Received = new List<object>();

        public void Update(object obj = null) { lock (Received) Received.Add(obj); }
        public void updateProgress(object aObject) { }
        public void notifyComplete(object aObject) { done.Set(); }

        /// <summary>Starts a command with a new observer and gives its response of type T.</summary>
        public static T Run<T>(Action<TestObserver> start) where T : class
        {
            TestObserver observer = new TestObserver();
            start(observer);
            return observer.Wait<T>();
        }

        /// <summary>Waits for the command to complete and gives the last response of type T.</summary>
        public T Wait<T>(int seconds = 60) where T : class
        {
            Assert.True(done.Wait(TimeSpan.FromSeconds(seconds)), "the command did not complete");
            lock (Received)
            {
                return Received.FindLast(o => o is T) as T;
            }
        }
    }
}
