using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Talreren.App.Core.ViewModels
{
    /// <summary>
    /// Navigation arguments, built from an anonymous object: new LoadStateEventArgs(new { uid, nIdx }).
    /// Values is public so the arguments survive the JSON round trip of a Shell route.
    /// </summary>
    public class LoadStateEventArgs : EventArgs
    {
        public Dictionary<string, object> Values { get; set; } = new Dictionary<string, object>();

        public LoadStateEventArgs()
        {
        }

        public LoadStateEventArgs(object values)
        {
            if (values != null)
            {
                Values = values.GetType().GetProperties().ToDictionary(x => x.Name, x => x.GetValue(values));
            }
        }

        public T GetValueOrDefault<T>(string key)
        {
            if (!Values.TryGetValue(key, out var value) || value == null)
            {
                return default(T);
            }
            if (value is T typed)
            {
                return typed;
            }
            return JToken.FromObject(value).ToObject<T>();
        }

        public T? GetValueAsNullable<T>(string key) where T : struct
        {
            return Values.ContainsKey(key) && Values[key] != null ? GetValueOrDefault<T>(key) : (T?)null;
        }
    }
}
