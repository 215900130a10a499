/*
 * Supplies a logger factory whose loggers accept every call and discard it. GetLogger<T> names
 * each logger after T's simple type name, and all log methods have empty bodies.
 */
using System;
using Talreren.App.Core.Network;
using Talreren.App.Core.PlatformSpecific;

[assembly: Xamarin.Forms.Dependency(typeof(Talreren.App.Forms.Droid.PlatformSpecific.NullLoggerFactory))]
namespace Talreren.App.Forms.Droid.PlatformSpecific
{
    public class NullLoggerFactory : ICrossPlatformLoggerFactory
    {
        public ICrossPlatformLogger GetLogger<T>()
        {
            return new NullLogger(typeof(T).Name);
        }
    }

    public class NullLogger : ICrossPlatformLogger
    {
        private readonly string name;

        public NullLogger(string name)
        {
            this.name = name;
        }
        /// <summary>
        /// Callers that check this flag will always go on to call Debug.
        /// </summary>
        public bool IsDebugEnabled => true;

        public void Debug(string message)
        {
        }
        public void Error(string message, Exception exception)
        {
        }
        public void Error(string message)
        {
        }

        #region info

        public void Info(string message)
        {
        }
        public void Info<T>(string message, TalrerenResult<T> result)
        {
        }
        public void Warn(string message)
        {
        }

        #endregion
    }
}
