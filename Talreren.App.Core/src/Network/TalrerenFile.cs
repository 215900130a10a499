/*
 * Wraps a resource Uri and derives a stable local file name from it, so the same URI string always
 * maps to the same name.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Talreren.App.Core.Network
{
    public class TalrerenFile
    {
        public Uri Uri { get; private set; }
        public string Name { get; private set; }
        public string NameWithExtension { get; private set; }

        public TalrerenFile(Uri Uri)
        {
            this.Uri = Uri;
            Name = Hash(Uri.OriginalString);
            // GetExtension returns the extension with its dot, which Trim removes before one dot
            // is added back: a URI ending in file.pdf gives hash.pdf, and one with no extension
            // gives a name ending in a bare dot.
            NameWithExtension = Name + "." + Path.GetExtension(Uri.OriginalString).Trim('.');
        }

        private static string Hash(string str)
        {
            using (var md5 = MD5.Create())
            {
                var builder = new StringBuilder();
                foreach (var b in md5.ComputeHash(Encoding.UTF8.GetBytes(str)))
                {
                    builder.Append(b.ToString("x2"));
                }

                return builder.ToString();
            }
        }
    }
}
