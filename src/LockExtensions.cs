/*
 * Lets any object be locked, try-locked with a millisecond timeout, or released, by calling
 * Monitor methods as extensions.
 */
using System.Threading;

namespace SeldeRex
{
    internal static class LockExtensions
    {
        public static void Enter(this object obj) => Monitor.Enter(obj);
        public static bool TryEnter(this object obj, int millisecondsTimeout) => Monitor.TryEnter(obj, millisecondsTimeout);
        public static void Exit(this object obj) => Monitor.Exit(obj);
    }
}
