using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using Avalonia;

namespace HotAvalonia;

/// <summary>
/// Because the attribute is conditional, it is dropped from call sites unless HOTAVALONIA_ENABLE is
/// defined.
/// </summary>
[ExcludeFromCodeCoverage]
[Conditional("HOTAVALONIA_ENABLE")]
[AttributeUsage(AttributeTargets.Method)]
internal sealed class AvaloniaHotReloadAttribute : Attribute;

/// <summary>
/// The default trivial implementation of HotAvalonia API (can be extended with custom implementation, if needed)
/// </summary>
[ExcludeFromCodeCoverage]
internal static class AvaloniaHotReloadExtensions
{
    /// <summary>
    /// This overload leaves the builder unchanged, so the chained configuration behaves the same as
    /// without it.
    /// </summary>
    [DebuggerStepThrough]
    public static AppBuilder UseHotReload(this AppBuilder builder)
        => builder;

    [DebuggerStepThrough]
    public static AppBuilder UseHotReload(this AppBuilder builder, Func<Assembly, string?> projectPathResolver)
        => builder;

    /// <summary>
    /// Calls to this method are removed at compile time unless HOTAVALONIA_ENABLE is defined, and
    /// when kept the body does nothing.
    /// </summary>
    [Conditional("HOTAVALONIA_ENABLE")]
    [DebuggerStepThrough]
    public static void EnableHotReload(this Application app,
        [CallerFilePath] string appFilePath = null!)
    { }

    [Conditional("HOTAVALONIA_ENABLE")]
    [DebuggerStepThrough]
    public static void EnableHotReload(this Application app,
        Func<Assembly, string?> projectPathResolver)
    { }

    [Conditional("HOTAVALONIA_ENABLE")]
    [DebuggerStepThrough]
    public static void DisableHotReload(this Application app)
    { }

}
