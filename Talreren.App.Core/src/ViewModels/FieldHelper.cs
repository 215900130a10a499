/*
 * Converts a raw stored field value into display text or a typed value, guided by field metadata.
 * Each conversion runs in two stages. The first stage switches on the MetaField type (image, date,
 * time, datetime, enum, url, number) and returns early only when parsing succeeds. Otherwise the
 * second stage looks up the first form cell configured for the entity and field (dynamic, rating,
 * boolean, picklist) and finally falls back to the raw text. GetLabel always yields strings,
 * GetTypedValue yields doubles and DateTimes where it can and caps leftover text through Truncate,
 * and GetTypedValueByFieldType runs only the type stage, with no metadata lookup.
 */
using Talreren.App.Core.Model;
using System;
using System.Globalization;
using System.Linq;

namespace Talreren.App.Core.ViewModels
{
    public static class FieldHelper
    {
        /// <summary>
        /// Type names are compared in lower case, so "Date" and "date" behave alike. A failed parse
        /// does not return: a "date" field holding "tomorrow" drops through to the form-cell checks
        /// and usually comes back unchanged. A null fieldValue skips the type stage but still
        /// reaches the form-cell stage.
        /// </summary>
        public static string GetLabel(this MetadataContainer metadata, DataContainer data, string entity_id, MetaField def, FieldValue fieldValue, bool removeValueLineReturn = false)
        {
            if (fieldValue != null)
            {
                // Images have no textual label, so they give an empty string even when a value is
                // stored.
                if(def?.Type.ToLower() == "image")
                {
                    return string.Empty;
                }
                if (def?.Type.ToLower() == "date")
                {
                    // Standard format strings in the current culture: "D" is the long date, "t"
                    // below is the short time, and "f" is the full date with a short time.
                    if(DateTimeOffset.TryParse(fieldValue?.Value, out var d))
                    {
                        return d.ToString("D");
                    }
                }
                if (def?.Type.ToLower() == "time")
                {
                    if (DateTimeOffset.TryParse(fieldValue?.Value, out var t))
                    {
                        return t.ToString("t");
                    }
                }
                if (def?.Type.ToLower() == "datetime")
                {
                    if (DateTimeOffset.TryParse(fieldValue?.Value, out var dt))
                    {
                        return dt.ToString("f");
                    }
                }
                if (def?.Type.ToLower() == "enum")
                {
                    // Looks the stored key up in the field's enumerations and returns its display
                    // value, or else the raw value.
                    return def?.Enumerations?.FirstOrDefault(e => e.Key == fieldValue?.Value).Value ?? fieldValue?.Value;
                }
                if (def?.Type.ToLower() == "url")
                {
                    // Relative URIs parse successfully but fail IsAbsoluteUri, so they fall
                    // through and show as raw text; absolute ones show only their host name.
                    if (Uri.TryCreate(fieldValue?.Value ?? string.Empty, UriKind.RelativeOrAbsolute, out var uriResult)
                        && uriResult.IsAbsoluteUri)
                    {
                        return uriResult.Host;
                    }
                }
                // Numbers are reformatted only when the field defines a format. Parsing uses the
                // invariant culture (dot decimal), but output uses the current culture, so
                // "1234.5" with format "0.00" prints "1234.50" or "1234,50" depending on the
                // culture. If ToString rejects the format, the empty catch lets the value continue
                // to the form-cell checks.
                if (def?.Type.ToLower() == "number" && def?.Format != null && double.TryParse(fieldValue?.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var num))
                {
                    try
                    {
                        return num.ToString(def?.Format);
                    }
                    catch { }
                }
            }

            // Only the first matching form cell is used. With none, formCell is null, every check
            // below fails, and the raw value is returned.
            var formCell = metadata.GetMetaFormCells(entity_id, def?.Id).FirstOrDefault();
            if (formCell?.Type?.ToLower() == "dynamic")
            {
                // Builds a view model for each entity of the configured dynamic type on every
                // call, then maps the stored identifier to that entity's name. An unmatched
                // identifier returns the raw value.
                var dynamics = data?.Entities.Where(e => e.MetaEntityId == formCell.Dyn_entity).Select(f => EntityViewModel.CreateDynamic(f, metadata, data, formCell.Dyn_name, formCell.Dyn_identifier)).ToArray();
                return dynamics?.FirstOrDefault(d => d.DynamicIdentifier == fieldValue?.Value)?.DynamicName ?? fieldValue?.Value;
            }
            if (formCell?.Type?.ToLower() == "rating")
            {
                // A value of "3" with Size 5 gives "3/5"; a null value gives "/5".
                return fieldValue?.Value + "/" + formCell?.Size.ToString();
            }
            if (formCell?.Type?.ToLower() == "boolean")
            {
                // Only text that bool.TryParse accepts (true/false in any case) becomes the
                // localized Yes/No. Other text falls through to the raw value.
                if(bool.TryParse(fieldValue?.Value, out var b))
                {
                    return b ? Resx.AppResources.Yes : Resx.AppResources.No;
                }
            }
            if (formCell?.Type?.ToLower() == "picklist")
            {
                if(formCell?.Choices != null)
                {
                    // The whole stored value is compared with the choice ids. With no match, pipes
                    // and spaces are trimmed from both ends, so "|a|b|" becomes "a|b".
                    return formCell.Choices.FirstOrDefault(c => c.Id == fieldValue?.Value)?.Value ?? fieldValue?.Value?.Trim(new[] { '|', ' ' });
                }
            }

            var value = fieldValue?.Value ?? string.Empty;
            // Newlines become spaces on request so multi-line text fits a single-line label;
            // carriage returns are left as they are.
            return removeValueLineReturn ? value.Replace('\n', ' ') : value;
        }

        /// <summary>
        /// Follows the same stages as GetLabel, but numbers come back as doubles whether or not a
        /// format is set, and date and datetime come back as DateTime. Text reaching the end is
        /// capped at 140 characters.
        /// </summary>
        public static object GetTypedValue(this MetadataContainer metadata, DataContainer data, string entity_id, MetaField def, FieldValue fieldValue, bool removeValueLineReturn = false)
        {
            if (fieldValue != null)
            {
                if (def?.Type.ToLower() == "number")
                {
                    if (double.TryParse(fieldValue?.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var num))
                    {
                        return num;
                    }
                }
                if (def?.Type.ToLower() == "image")
                {
                    return string.Empty;
                }
                if (def?.Type.ToLower() == "date")
                {
                    if (DateTimeOffset.TryParse(fieldValue?.Value, out var d))
                    {
                        // Date keeps the calendar date of the parsed value at midnight and
                        // discards the offset.
                        return d.Date;
                    }
                }
                if (def?.Type.ToLower() == "time")
                {
                    if (DateTimeOffset.TryParse(fieldValue?.Value, out var t))
                    {
                        // Times stay formatted strings rather than becoming a time value.
                        return t.ToString("t");
                    }
                }
                if (def?.Type.ToLower() == "datetime")
                {
                    if (DateTimeOffset.TryParse(fieldValue?.Value, out var dt))
                    {
                        // DateTime drops the offset without converting to UTC or local time.
                        return dt.DateTime;
                    }
                }
                if (def?.Type.ToLower() == "enum")
                {
                    return def?.Enumerations?.FirstOrDefault(e => e.Key == fieldValue?.Value).Value ?? fieldValue?.Value;
                }
                if (def?.Type.ToLower() == "url")
                {
                    if (Uri.TryCreate(fieldValue?.Value ?? string.Empty, UriKind.RelativeOrAbsolute, out var uriResult)
                        && uriResult.IsAbsoluteUri)
                    {
                        return uriResult.Host;
                    }
                }
            }

            var formItem = metadata.GetMetaFormCells(entity_id, def?.Id).FirstOrDefault();
            if (formItem?.Type?.ToLower() == "dynamic")
            {
                var entities = data.Entities.Where(e => e.MetaEntityId == formItem.Dyn_entity);
                var entityViewModels = entities.Select(f => EntityViewModel.CreateDynamic(f, metadata, data, formItem.Dyn_name, formItem.Dyn_identifier)).ToArray();
                return entityViewModels.FirstOrDefault(d => d.DynamicIdentifier == fieldValue?.Value)?.DynamicName ?? fieldValue?.Value;
            }
            if (formItem?.Type?.ToLower() == "rating")
            {
                return fieldValue?.Value + "/" + formItem?.Size.ToString();
            }
            if (formItem?.Type?.ToLower() == "boolean")
            {
                if (bool.TryParse(fieldValue?.Value, out var b))
                {
                    return b ? Resx.AppResources.Yes : Resx.AppResources.No;
                }
            }
            if (formItem?.Type?.ToLower() == "picklist")
            {
                if (formItem?.Choices != null)
                {
                    return formItem.Choices.FirstOrDefault(c => c.Id == fieldValue?.Value)?.Value ?? fieldValue?.Value?.Trim(new[] { '|', ' ' });
                }
            }

            var value = fieldValue?.Value ?? string.Empty;
            value = removeValueLineReturn ? value.Replace('\n', ' ') : value;
            // A 145-character value becomes its first 140 characters plus " ...".
            return Truncate(value, 140);
        }

        /// <summary>
        /// Null passes through unchanged, as do strings no longer than max_length. Longer strings
        /// are cut and marked, so the result can exceed max_length by the four characters of "
        /// ...".
        /// </summary>
        public static string Truncate(string source, int max_length)
        {
            if (source != null)
            {
                if (source.Length > max_length)
                {
                    source = source.Substring(0, max_length);
                    source += " ...";
                }
            }
            return source;
        }

        /// <summary>
        /// Tuple-based variant of the type stage only. It has no form-cell lookup, no newline
        /// replacement and no truncation, so it needs neither metadata nor data containers.
        /// </summary>
        public static object GetTypedValueByFieldType(this Tuple<MetaField, FieldValue> fieldAndValue)
        {
            var def = fieldAndValue.Item1;
            var fieldValue = fieldAndValue.Item2;
            if (fieldValue != null)
            {
                if (def?.Type.ToLower() == "number")
                {
                    if (double.TryParse(fieldValue?.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var num))
                    {
                        return num;
                    }
                }
                if (def?.Type.ToLower() == "image")
                {
                    return string.Empty;
                }
                if (def?.Type.ToLower() == "date")
                {
                    if (DateTimeOffset.TryParse(fieldValue?.Value, out var d))
                    {
                        return d.Date;
                    }
                }
                if (def?.Type.ToLower() == "time")
                {
                    if (DateTimeOffset.TryParse(fieldValue?.Value, out var t))
                    {
                        return t.ToString("t");
                    }
                }
                if (def?.Type.ToLower() == "datetime")
                {
                    if (DateTimeOffset.TryParse(fieldValue?.Value, out var dt))
                    {
                        return dt.DateTime;
                    }
                }
                if (def?.Type.ToLower() == "enum")
                {
                    return def?.Enumerations?.FirstOrDefault(e => e.Key == fieldValue?.Value).Value ?? fieldValue?.Value;
                }
                if (def?.Type.ToLower() == "url")
                {
                    if (Uri.TryCreate(fieldValue?.Value ?? string.Empty, UriKind.RelativeOrAbsolute, out var uriResult)
                        && uriResult.IsAbsoluteUri)
                    {
                        return uriResult.Host;
                    }
                }
            }
            // Unrecognized types and failed parses return the raw value, or an empty string when
            // there is none.
            return fieldValue?.Value ?? string.Empty;
        }
    }
}
