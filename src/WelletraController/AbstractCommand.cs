/*
 * Base for commands that CController runs on a background worker thread.
 */
using LibNotifier;
using System;

namespace WelletraController
{
    public abstract class AbstractCommand
    {
        public IObserver observer;
        public abstract Int32 Execute();
    }
}
