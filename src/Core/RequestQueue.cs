using System;
using System.Collections.Generic;

namespace Circular.CorelDraw.Core
{
    /// <summary>
    /// Serializa el acceso al bridge: los pedidos del webview llegan al hilo de
    /// UI en orden y el polling del watcher se suspende mientras uno corre.
    /// </summary>
    public sealed class RequestQueue
    {
        /// <summary>
        /// Holds work that arrives while another item is running.
        /// </summary>
        private readonly Queue<Action> _waiting = new Queue<Action>();

        /// <summary>True mientras corre una operación; suspende el watcher.</summary>
        public bool Busy { get; private set; }

        /// <summary>
        /// Reentrant calls made during work are queued instead of nesting, and they run in arrival
        /// order before Run returns.
        /// </summary>
        public void Run(Action work)
        {
            if (Busy)
            {
                _waiting.Enqueue(work);
                return;
            }
            Busy = true;
            try { work(); }
            finally
            {
                // Vacía lo que entró mientras corría, sin soltar Busy.
                try { while (_waiting.Count > 0) _waiting.Dequeue()(); }
                finally { Busy = false; }
            }
        }
    }
}
