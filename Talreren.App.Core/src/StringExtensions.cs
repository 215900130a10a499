/*
 * Splits each accented letter into its base letter and combining marks (FormD), drops the marks,
 * then recomposes the rest (FormC). Letters with no decomposition, such as "ø", are kept
 * unchanged.
 */
using System.Globalization;
using System.Linq;
using System.Text;

namespace Talreren.App.Core
{
    public static class StringExtensions
    {
        /// <summary>
        /// "Élève" gives "Eleve", so a filter ignores accents.
        /// </summary>
        public static string RemoveDiacritics(this string s)
        {
            var decomposed = s.Normalize(NormalizationForm.FormD);
            var kept = decomposed.Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray();
            return new string(kept).Normalize(NormalizationForm.FormC);
        }
    }
}
