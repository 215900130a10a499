/*
 * Three-part version number (version.feature.patch) with parsing from dotted text, ordering and
 * "x.y.z" output. Comparison converts both sides to System.Version.
 */
using System;

namespace Talreren.App.Core.Model
{
    /// <summary>
    ///     Holds the data related to a Talreren version
    /// </summary>
    public class ProductVersion
    {
        public ProductVersion(int versionNumber, int featureNumber, int patchNumber)
        {
            VersionNumber = versionNumber;
            FeatureNumber = featureNumber;
            PatchNumber = patchNumber;
        }

        public ProductVersion()
        {
        }

        public static ProductVersion Parse(string versionText)
        {
            // Null, empty or blank text yields null rather than a version.
            if (string.IsNullOrWhiteSpace(versionText))
                return null;
            var versionStrings = versionText.Split('.');

            var versionCount = versionStrings.Length;
            if (versionCount >= 1 && int.TryParse(versionStrings[0], out int number))
            {
                var version = new ProductVersion {VersionNumber = number};

                if (versionCount >= 2 && int.TryParse(versionStrings[1], out number))
                {
                    version.FeatureNumber = number;
                    if (versionCount >= 3 && int.TryParse(versionStrings[2], out number))
                    {
                        version.PatchNumber = number;
                    }
                }

                return version;
            }

            return null;
        }

        public int VersionNumber { get; set; }

        public int FeatureNumber { get; set; }

        public int PatchNumber { get; set; }

        /// <summary>
        ///     Test if provided version is newer than this version.
        /// </summary>
        public bool IsNewer(ProductVersion productVersion)
        {
            // This calls CompareTo on the argument, so a null argument throws
            // NullReferenceException. Example: this is 1.2.0 and the argument is 1.3.0, so the
            // comparison is positive and the result is true.
            return productVersion.CompareTo(this) > 0;
        }

        /// <summary>
        ///     Compares current instance with another version
        /// </summary>
        public int CompareTo(ProductVersion productVersion)
        {
            if (productVersion == null)
                throw new ArgumentNullException("productVersion");

            // Every component must be non-negative, or Version's constructor throws
            // ArgumentOutOfRangeException; int.TryParse in Parse accepts a leading minus sign.
            var v1 = new Version(productVersion.VersionNumber, productVersion.FeatureNumber, productVersion.PatchNumber);
            var v0 = new Version(VersionNumber, FeatureNumber, PatchNumber);

            // Components are compared in order: version, then feature, then patch.
            return v0.CompareTo(v1);
        }

        public override string ToString()
        {
            // Output always has three parts, so Parse("4") prints as "4.0.0".
            return $"{VersionNumber}.{FeatureNumber}.{PatchNumber}";
        }
    }
}
