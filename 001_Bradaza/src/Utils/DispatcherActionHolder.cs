/*
 * Pairs an action with a flag recording whether it has run.
 */
using System;

namespace Bradaza.Utils
{
    internal class DispatcherActionHolder
    {
        public Action action;
        public bool actionRun = false;
    }
}
