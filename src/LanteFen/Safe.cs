using System;
using UnityEngine;

namespace LanteFen
{
    internal static class Safe
    {
        // An exception is logged with its label and goes no further, so the game's frame goes on.
        public static void Run(string label, Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogError($"{label} : {e}"); }
        }
    }
}
