/*
 * Logging contract that each platform implements, with a factory that returns a logger for the
 * type argument given.
 */
using System;
using Talreren.App.Core.Network;

namespace Talreren.App.Core.PlatformSpecific
{
    public interface ICrossPlatformLogger
    {
        bool IsDebugEnabled { get; }
        void Debug(string message);
        void Info(string message);
        /// <summary>
        /// Logs a message together with a request result.
        /// </summary>
        void Info<T>(string message, TalrerenResult<T> result);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    public interface ICrossPlatformLoggerFactory
    {
        ICrossPlatformLogger GetLogger<T>();
    }
}
