using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Talreren.App.Core.Services;

namespace Talreren.App.Core.Model
{
    public class Entity
    {
        public string Id
        {
            get;
            set;
        }

        // Universal identifier, used to identify entities between native and backend
        public string Uid
        {
            get;
            set;
        }

        public string RedirectToUid
        {
            get;
            set;
        }

        // Uid that must be used when the entity wants browsing. In normal mode Uid, but it is overloaded if an automatic redirection is given,
        // RedirectToUid specifies which Uid to automatically open in the Uid field when browsing
        public string MapUid
        {
            get
            {
                // A non-null RedirectToUid wins even when it is empty or whitespace, while
                // EnableAutoBrowse treats such a value as no redirection.
                return RedirectToUid != null ? RedirectToUid : Uid;
            }
        }

        // Determines if the Uid is automatically filled in when browsing
        public bool EnableAutoBrowse
        {
            get
            {
                return !string.IsNullOrWhiteSpace(RedirectToUid);
            }
        }

        public string SplitId
        {
            get;
            set;
        }

        public string MetaEntityId
        {
            get;
            set;
        }

        public EntityGeolocation Geolocation
        {
            get;
            set;
        }

        public EntityDocument Document
        {
            get;
            set;
        }

        public bool HasMindmap;

        public bool IsFavorite
        {
            get;
            set;
        }

        /// <summary>
        /// First value wins: a second add for the same key, in any letter case, is ignored rather
        /// than overwriting.
        /// </summary>
        public void AddFieldValue(string key, string value)
        {
            if (FieldValues.ContainsKey(key)) return;

            FieldValues.Add(key, value);
        }

        /// <summary>
        /// Returns null both for a null key and for a missing key, so callers cannot tell the two
        /// apart.
        /// </summary>
        public string GetFieldValue(string key)
        {
            if (key == null) return null;

            string value;                   // safer this way : always returns null if not found
            FieldValues.TryGetValue(key, out value);

            return value;
        }

        /// <summary>
        /// Keys compare case-insensitively. A dictionary assigned through the setter keeps its own
        /// comparer, which may differ.
        /// </summary>
        public Dictionary<string, string> FieldValues
        {
            get;
            set;
        } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public bool EnableOffline = true;
    }

    // Document
    public class EntityDocument
    {
        /// <summary>
        /// MIME type, name and size are stored as given and never checked against the file at Url.
        /// </summary>
        public string Url //[!]is a path in case of a document of type MindMap
        {
            get;
            set;
        }

        public string MimeType
        {
            set;
            get;
        }

        public string FileName
        {
            set;
            get;
        }

        public int FileSize
        {
            set;
            get;
        }

        public bool IsDisabled
        {
            set;
            get;
        }
    }

    // Geolocation
    public class EntityGeolocation
    {
        public double Lat
        {
            get;
            set;
        }

        public double Lng
        {
            get;
            set;
        }

        /// <summary>
        /// Distance and unit are kept as strings and are not parsed here.
        /// </summary>
        public string mDist
        {
            set;
            get;
        }

        public string mUnit
        {
            set;
            get;
        }    
    }
}
