/*
 * Static logging entry points: one method per severity letter (error, info, debug, verbose,
 * warning), each taking a tag and a message, plus two Talreren overloads that take a message and,
 * optionally, an object.
 */
using System.Diagnostics;

namespace Talreren.App.Core.Model
{
    public class Log
    {
        /// <summary>
        /// Prefix labels, one per severity level.
        /// </summary>
        private static readonly string LOG_ERROR = "[Error] : ";
        private static readonly string LOG_WARNING = "[Warning] : ";
        private static readonly string LOG_INFO = "[Info] : ";
        private static readonly string LOG_DEBUG = "[Debug] : ";
        private static readonly string LOG_VERBOSE = "[Verbose] : ";



        public static void E(string tag, string message)
        {
        }

        public static void I(string tag, string message)
        {
        }

        public static void D(string tag, string message)
        {
        }

        public static void V(string tag, string message)
        {
        }

        public static void W(string tag, string message)
        {
        }

        public static void Talreren(string message)
        {
        }

        public static void Talreren(object o, string message)
        {
        }
    }
}
