// Stand-in for HandyControl's FunctionEventArgs<T> (HandyControl is served by no package registry).
using System;

namespace HandyControl.Data
{
    /// <summary>
    /// Carries the new value of a control's change event.
    /// </summary>
    public class FunctionEventArgs<T> : EventArgs
    {
        public FunctionEventArgs(T info)
        {
            Info = info;
        }

        public T Info { get; }
    }
}
