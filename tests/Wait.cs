using System;
using System.Threading;

namespace BackEnd.Tests
{
    internal static class Wait
    {
        /// <summary>Checks the condition every 50 ms, at most tries times; gives its last answer.</summary>
        public static bool Until(Func<bool> condition, int tries = 200)
        {
            for (int i = 0; i < tries && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            return condition();
        }
    }
}
