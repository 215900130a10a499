using System;
using Talreren.App.Core.Network;
using Talreren.App.Core.PlatformSpecific;

[assembly: Xamarin.Forms.Dependency(typeof(Talreren.App.Forms.Droid.PlatformSpecific.WindowsLoggerFactory))]
namespace Talreren.App.Forms.Droid.PlatformSpecific
{
    public class WindowsLoggerFactory : ICrossPlatformLoggerFactory
    {
        /// <summary>
        /// Loggers are named by the type's short name, without its namespace.
        /// </summary>
        public ICrossPlatformLogger GetLogger<T>()
        {
            return new WindowsLogger(typeof(T).Name);
        }
    }

    public class WindowsLogger : ICrossPlatformLogger
    {
        private readonly string name;

        public WindowsLogger(string name)
        {
            this.name = name;
        }
        /// <summary>
        /// This reports true even though every logging method discards its input.
        /// </summary>
        public bool IsDebugEnabled => true;

        public void Debug(string v)
        {
        }
        public void Error(string v, Exception ex)
        {
        }
        public void Error(string v)
        {
        }

        #region info

        public void Info(string originalString)
        {
        }
        public void Info<T>(string v, TalrerenResult<T> res)
        {
        }
        public void Warn(string v)
        {
        }

        #endregion
    }
}
