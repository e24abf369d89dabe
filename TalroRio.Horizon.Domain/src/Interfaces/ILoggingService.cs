/*
 * Logs messages at four levels, each tagged with a component name, and only errors can take an
 * exception.
 */
using System;

namespace TalroRio.Horizon.Domain.Interfaces;

public interface ILoggingService
{
    void LogInfo(string component, string message);
    void LogWarning(string component, string message);
    void LogError(string component, string message, Exception exception = null);
    void LogDebug(string component, string message);
}
