/*
 * Exposes one global service provider, assignable only within this assembly.
 */
using System;

namespace Dordetec.Abot.Focuser.Windows.Modern
{
    public static class Locator
    {
        public static IServiceProvider Provider { get; internal set; }
    }
}
