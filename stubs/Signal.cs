// Stand-in for the Signal library (namespaces Signal and Signals), which can't be had here:
// a typed signal that calls the handlers bound to it.
using System;
using System.Collections.Generic;

namespace Signal
{
    public class Signal<T>
    {
        List<Action<T>> _handlers = new List<Action<T>>();

        public void Bind(Action<T> handler)
        {
            if (!_handlers.Contains(handler))
                _handlers.Add(handler);
        }

        public void Unbind(Action<T> handler)
        {
            _handlers.Remove(handler);
        }

        public void Execute(T value)
        {
            // A handler may bind or unbind while the signal runs.
            foreach (Action<T> handler in _handlers.ToArray())
                handler(value);
        }

        public void Dispose()
        {
            _handlers.Clear();
        }
    }
}

namespace Signals
{
    // src/ names this namespace in a using only; a namespace exists in an assembly through a type.
    internal static class NamespacePlaceholder { }
}
