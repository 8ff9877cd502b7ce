using System;
using Bradaza.Utils;

namespace Bradaza
{
    /// <summary>
    /// The name under which the app posts work to the main thread. It is TALSALIODispatcher: the
    /// action runs at once on the main thread, otherwise in the dispatcher's next Update.
    /// </summary>
    public static class Dispatcher
    {
        public static void InvokeAsync(Action action)
        {
            TALSALIODispatcher.InvokeAsync(action);
        }
    }
}
