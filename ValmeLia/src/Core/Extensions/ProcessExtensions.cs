/*
 * Reports whether a process is alive by looking up its id again; a null process, or an id whose
 * lookup throws ArgumentException, gives false.
 */
using System;
using System.Diagnostics;

namespace ValmeLia.Core.Extensions
{
    public static class ProcessExtensions
    {
        public static bool IsRunning(this Process process)
        {
            if (process is null) return false;

            try
            {
                Process.GetProcessById(process.Id);
            }
            catch (ArgumentException)
            {
                return false;
            }

            return true;
        }
    }
}
