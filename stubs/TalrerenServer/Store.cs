// Stand-in for the app's remote web API (not here): the seed data and the state kept while the server runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Talreren.App.Core.WsModel;

namespace TalrerenServer
{
    /// <summary>
    /// The billing behind POST Purchase. It answers unpaid; only a test's own code may set AnswerPaid.
    /// </summary>
    public static class Billing
    {
        public static bool AnswerPaid;
    }

    /// <summary>
    /// A refused request: sent as an ErrorResponse with this status.
    /// </summary>
    public class ApiException : Exception
    {
        public int Status { get; }
        public string Key { get; }

        public ApiException(int status, string key, string message) : base(message)
        {
            Status = status;
            Key = key;
        }
    }

    public class User
    {
        public string Login, Password, Id, Token;
        public int? Expiration;
    }

    public class Record
    {
        public string Entity, Id, Parent, Trace, Redirect, Warning;
        public double? Lat, Lng;
        public XElement Document;
        public Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string Uid => Entity + "." + Id;

        public string Get(string field)
        {
            return field != null && Values.TryGetValue(field, out var v) ? v : null;
        }
    }

    /// <summary>
    /// A mind-map node: a record, or a group (its definition from the seed's Groups).
    /// </summary>
    public class Node
    {
        public Record Record;
        public XElement Group;
        public bool Disabled;
        public List<Node> Children = new List<Node>();
    }

    public class Store
    {
        public readonly object Gate = new object();
        public readonly string Folder;
        public readonly XElement Structure;
        public readonly List<User> Users;
        public readonly List<Record> Records;
        public readonly Dictionary<string, User> Sessions = new Dictionary<string, User>();
        public readonly Dictionary<string, List<string>> Favorites = new Dictionary<string, List<string>>();
        public readonly Dictionary<string, Dictionary<string, XElement>> Layouts = new Dictionary<string, Dictionary<string, XElement>>();
        public readonly Dictionary<string, HashSet<string>> Purchases = new Dictionary<string, HashSet<string>>();
        public readonly Dictionary<string, string> NotificationTokens = new Dictionary<string, string>();
        readonly Dictionary<string, string> savedForms = new Dictionary<string, string>();
        readonly List<XElement> groups, shortcuts, splits;
        int nextId;
        string sessionsFile;

        public Store(string folder)
        {
            Folder = folder;
            var seed = XElement.Load(Path.Combine(folder, "seed.xml"));
            Structure = new XElement("Root", new XAttribute("version", "1.0"), seed.Element("Structure").Elements());
            if (Structure.Elements().First().Name != "Entities" || Structure.Element("Settings") == null || Structure.Element("Formulars") == null)
            {
                throw new InvalidDataException("seed.xml: Structure must begin with Entities and hold Settings and Formulars.");
            }
            Users = seed.Element("Users").Elements("User").Select(u => new User
            {
                Login = (string)u.Attribute("login"),
                Password = (string)u.Attribute("password"),
                Id = (string)u.Attribute("id"),
                Token = (string)u.Attribute("token"),
                Expiration = (int?)u.Attribute("expiration")
            }).ToList();
            foreach (var f in seed.Elements("Favorites"))
            {
                Favorites[(string)f.Attribute("user")] = f.Elements("Uid").Select(x => x.Value).ToList();
            }
            groups = seed.Element("Groups").Elements("Group").ToList();
            shortcuts = seed.Element("Shortcuts").Elements("Shortcut").ToList();
            splits = seed.Element("Splits").Elements("Split").ToList();
            Records = seed.Element("Records").Elements("Record").Select(r => new Record
            {
                Entity = (string)r.Attribute("entity"),
                Id = (string)r.Attribute("id"),
                Parent = (string)r.Attribute("parent"),
                Trace = (string)r.Attribute("trace"),
                Redirect = (string)r.Attribute("redirect"),
                Warning = (string)r.Attribute("warning"),
                Lat = (double?)r.Attribute("lat"),
                Lng = (double?)r.Attribute("lng"),
                Document = r.Element("Document"),
                Values = r.Elements("I").ToDictionary(i => (string)i.Attribute("id"), i => i.Value, StringComparer.OrdinalIgnoreCase)
            }).ToList();
            nextId = Records.Select(r => int.TryParse(r.Id, out var n) ? n : 0).DefaultIfEmpty().Max() + 1;
        }

        /// <summary>
        /// Sessions outlive a restart when kept in a state folder: its sessions.txt (a session id
        /// and its user id a line) is read here and written at each new session.
        /// </summary>
        public void KeepSessionsIn(string stateFolder)
        {
            Directory.CreateDirectory(stateFolder);
            sessionsFile = Path.Combine(stateFolder, "sessions.txt");
            foreach (var line in File.Exists(sessionsFile) ? File.ReadAllLines(sessionsFile) : new string[0])
            {
                var parts = line.Split('\t');
                var user = Users.FirstOrDefault(x => parts.Length == 2 && x.Id == parts[1]);
                if (user != null)
                {
                    Sessions[parts[0]] = user;
                }
            }
        }

        public void AddSession(string id, User user)
        {
            Sessions[id] = user;
            if (sessionsFile != null)
            {
                File.WriteAllLines(sessionsFile, Sessions.Select(x => x.Key + "\t" + x.Value.Id));
            }
        }

        public User Session(string id)
        {
            return !string.IsNullOrEmpty(id) && Sessions.TryGetValue(id, out var u) ? u : null;
        }

        public Record Find(string uid)
        {
            return Records.FirstOrDefault(r => r.Uid == uid);
        }

        public IEnumerable<XElement> Fields(string entity)
        {
            return Structure.Element("Entities").Elements("Entity").Where(e => (string)e.Attribute("id") == entity).Elements("Def").Elements();
        }

        public string FieldType(string entity, string field)
        {
            return (string)Fields(entity).FirstOrDefault(f => string.Equals((string)f.Attribute("id"), field, StringComparison.OrdinalIgnoreCase))?.Attribute("type");
        }

        /// <summary>
        /// The record's visible fields (images left out) as "Name: value" lines, an enumeration by its label.
        /// </summary>
        public IEnumerable<string> Sheet(Record r)
        {
            foreach (var f in Fields(r.Entity).Where(f => (string)f.Attribute("visible") == "true" && (string)f.Attribute("type") != "image"))
            {
                var value = r.Get((string)f.Attribute("id"));
                if (!string.IsNullOrEmpty(value))
                {
                    yield return (string)f.Attribute("name") + ": " + (f.Descendants("Enumeration").FirstOrDefault(e => (string)e.Attribute("id") == value)?.Value ?? value);
                }
            }
        }

        /// <summary>
        /// The split id (groupID) of a record: the value of the field the seed's Splits names for its entity.
        /// </summary>
        public string Split(Record r)
        {
            return r.Get((string)splits.FirstOrDefault(s => (string)s.Attribute("entity") == r.Entity)?.Attribute("field"));
        }

        public List<string> FavoritesOf(User u)
        {
            if (!Favorites.TryGetValue(u.Id, out var list))
            {
                Favorites[u.Id] = list = new List<string>();
            }
            return list;
        }

        /// <summary>
        /// A purchase of a uid unlocks that record and every record below it (its parent chain).
        /// </summary>
        public bool Unlocked(User u, Record r)
        {
            Purchases.TryGetValue(u.Id, out var bought);
            for (int depth = 0; r != null && depth < 10; depth++, r = Find(r.Parent))
            {
                if (bought?.Contains(r.Uid) == true)
                {
                    return true;
                }
            }
            return false;
        }

        public bool DocumentDisabled(User u, Record r)
        {
            return (bool?)r.Document?.Attribute("locked") == true && !Unlocked(u, r);
        }

        /// <summary>
        /// The mind map of root: its groups (Groups of the seed for the record's entity), each
        /// holding the records whose parent is that record, down to two record levels.
        /// </summary>
        public Node Tree(User u, Record root)
        {
            return Build(u, root, new HashSet<string> { root.Uid }, 0);
        }

        Node Build(User u, Record r, HashSet<string> path, int depth)
        {
            var node = new Node { Record = r };
            if (depth == 2)
            {
                return node;
            }
            foreach (var g in groups.Where(g => (string)g.Attribute("owner") == r.Entity))
            {
                var group = new Node { Group = g, Disabled = (bool?)g.Attribute("locked") == true && !Unlocked(u, r) };
                if (!group.Disabled && g.Attribute("errorTitle") == null && g.Attribute("errorMessage") == null)
                {
                    foreach (var c in Records.Where(c => c.Parent == r.Uid && c.Entity == (string)g.Attribute("entityId") && !path.Contains(c.Uid)))
                    {
                        group.Children.Add(Build(u, c, new HashSet<string>(path) { c.Uid }, depth + 1));
                    }
                }
                if (depth == 0 || group.Children.Count > 0)
                {
                    node.Children.Add(group);
                }
            }
            return node;
        }

        /// <summary>
        /// GET Form?fId=: a shortcut uid (PEntity@uid) first, else a meta-entity id (pick lists).
        /// </summary>
        public List<Record> Portfolio(string fId)
        {
            var pe = Structure.Element("Portfolio").Elements("PEntity").FirstOrDefault(p => (string)p.Attribute("uid") == fId);
            var entity = pe != null ? (string)pe.Attribute("id") : Fields(fId).Any() ? fId : null;
            if (entity == null)
            {
                return null;
            }
            var filter = pe == null ? null : shortcuts.FirstOrDefault(s => (string)s.Attribute("uid") == fId);
            return Records.Where(r => r.Entity == entity
                && (filter == null || string.Equals(r.Get((string)filter.Attribute("field")), (string)filter.Attribute("value"), StringComparison.OrdinalIgnoreCase))).ToList();
        }

        /// <summary>
        /// Every word of the query must be found in one of the record's values (image fields
        /// excepted), ignoring case and accents; entity narrows it, and so do the comma-separated
        /// countries for the entities that have a country field.
        /// </summary>
        public List<Record> Search(string query, string entity, string country)
        {
            var words = Fold(query).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var countries = country?.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            return Records.Where(r => (string.IsNullOrEmpty(entity) || string.Equals(r.Entity, entity, StringComparison.OrdinalIgnoreCase))
                && (countries == null || FieldType(r.Entity, "country") == null || countries.Contains(r.Get("country") ?? "", StringComparer.OrdinalIgnoreCase))
                && words.All(w => r.Values.Any(v => FieldType(r.Entity, v.Key) != "image" && Fold(v.Value).Contains(w)))).ToList();
        }

        static string Fold(string s)
        {
            var sb = new StringBuilder();
            foreach (var c in (s ?? "").Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    sb.Append(char.ToLowerInvariant(c));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The geolocated records within deltaLatitude and deltaLongitude of the centre (the
        /// longitude wraps at 180 degrees), at most 200.
        /// </summary>
        public List<Record> Geo(double lat, double lng, double dLat, double dLng)
        {
            return Records.Where(r => r.Lat != null && r.Lng != null && Math.Abs(r.Lat.Value - lat) <= dLat
                && 180 - Math.Abs(180 - Math.Abs(r.Lng.Value - lng) % 360) <= dLng).Take(200).ToList();
        }

        /// <summary>
        /// POST Formular: creation adds a record, edition changes its mapped fields, deletion
        /// removes it (and its favourites) once its yes/no cell is sent set. A creation or deletion
        /// sent again with the same body by the same user (a replay of the app's queue) changes
        /// nothing and gets the first answer.
        /// </summary>
        public string SaveForm(User u, SaveFormContentRequest content, string body)
        {
            var form = Structure.Element("Formulars").Elements("Formular").FirstOrDefault(f => (string)f.Attribute("id") == content?.MetaEntityId && (string)f.Attribute("name") == content.FormName)
                ?? throw new ApiException(404, "FORM_UNKNOWN", "No form " + content?.MetaEntityId + "." + content?.FormName + ".");
            var type = ((string)form.Attribute("type"))?.ToLowerInvariant();
            var key = u.Id + "\n" + Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(body)));
            if (type != "edition" && savedForms.TryGetValue(key, out var done))
            {
                return done;
            }
            var cells = new Dictionary<string, string[]>();
            foreach (var c in content.Cells ?? new SaveFormCellContentRequest[0])
            {
                cells[c.Id ?? ""] = (c.Choices ?? new string[0]).Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()).ToArray();
            }
            Record record;
            if (type == "creation")
            {
                record = new Record { Entity = content.MetaEntityId, Id = (nextId++).ToString() };
            }
            else
            {
                record = Find(content.Uid);
                if (record == null || record.Entity != content.MetaEntityId)
                {
                    throw new ApiException(404, "RECORD_UNKNOWN", "No " + content.MetaEntityId + " " + content.Uid + ".");
                }
                var splits = form.Element("Splits")?.Elements("Split").Select(s => s.Value).ToList();
                if (splits?.Count > 0 && !splits.Contains(Split(record)))
                {
                    throw new ApiException(400, "FORM_NOT_APPLICABLE", (string)form.Attribute("label") + ": not for this record.");
                }
            }
            if (type == "deletion")
            {
                var unset = form.Elements("Item").FirstOrDefault(i => !(cells.TryGetValue((string)i.Attribute("id"), out var v) && v.SequenceEqual(new[] { "true" })));
                if (unset != null)
                {
                    throw new ApiException(400, "DELETION_NOT_CONFIRMED", (string)unset.Attribute("label") + ": not set, nothing deleted.");
                }
                Records.Remove(record);
                foreach (var list in Favorites.Values)
                {
                    list.Remove(record.Uid);
                }
                return savedForms[key] = record.Uid;
            }
            if (type != "creation" && type != "edition")
            {
                throw new ApiException(400, "FORM_TYPE", "Unknown form type " + type + ".");
            }
            var changes = new List<Action>();
            foreach (var item in form.Elements("Item").Where(i => (bool?)i.Attribute("ReadOnly") != true))
            {
                var id = (string)item.Attribute("id");
                var label = (string)item.Attribute("label") ?? id;
                var sent = cells.TryGetValue(id, out var values);
                var required = (bool?)item.Attribute("nullable") == false && item.Attribute("parentCell") == null;
                if (required && (type == "creation" || sent) && (values == null || values.Length == 0))
                {
                    throw new ApiException(400, "FIELD_REQUIRED", label + " is required.");
                }
                if (!sent)
                {
                    continue;
                }
                if ((int?)item.Attribute("max") is int max && values.Length > max)
                {
                    throw new ApiException(400, "TOO_MANY_CHOICES", label + ": at most " + max + " choice(s).");
                }
                var mapping = item.Element("Mapping");
                var field = (string)mapping?.Element("Field");
                var value = string.Join("|", values);
                var foreignEntity = (string)mapping?.Element("ForeignEntity");
                if (foreignEntity != null && value != "")
                {
                    var foreignField = (string)mapping.Element("ForeignField");
                    var parent = Records.FirstOrDefault(p => p.Entity == foreignEntity && string.Equals(p.Get(foreignField), value, StringComparison.OrdinalIgnoreCase))
                        ?? throw new ApiException(400, "FOREIGN_UNKNOWN", label + ": no " + foreignEntity + " " + value + ".");
                    changes.Add(() => record.Parent = parent.Uid);
                }
                if (field != null)
                {
                    changes.Add(() =>
                    {
                        if (value == "")
                        {
                            record.Values.Remove(field);
                        }
                        else
                        {
                            record.Values[field] = value;
                        }
                    });
                }
            }
            changes.ForEach(a => a());
            if (type == "creation")
            {
                Records.Add(record);
            }
            return savedForms[key] = record.Uid;
        }

        /// <summary>
        /// POST Favorite: the uids go on top, in the order sent; known ones are left in place.
        /// </summary>
        public void AddFavorites(User u, string[] uids)
        {
            var list = FavoritesOf(u);
            var added = uids.Distinct().Where(x => !list.Contains(x)).ToList();
            var unknown = added.FirstOrDefault(x => Find(x) == null);
            if (unknown != null)
            {
                throw new ApiException(404, "RECORD_UNKNOWN", "No record " + unknown + ".");
            }
            var max = (int?)Structure.Element("MaximumFavoriteCount");
            if (max != null && list.Count + added.Count > max)
            {
                throw new ApiException(409, "FAVORITES_FULL", "At most " + max + " favourites.");
            }
            list.InsertRange(0, added);
        }

        /// <summary>
        /// PUT Favorite: the app sends the favourites bottom first (the reverse of the display
        /// order). The new order is that list reversed; favourites it leaves out stay at the bottom.
        /// </summary>
        public void ReorderFavorites(User u, string[] uids)
        {
            var list = FavoritesOf(u);
            var ordered = uids.Reverse().Distinct().Where(list.Contains).ToList();
            ordered.AddRange(list.Where(x => !ordered.Contains(x)));
            list.Clear();
            list.AddRange(ordered);
        }

        /// <summary>
        /// POST Layout: the user's own labels, fields, colour, icon and split layouts of one
        /// entity, merged into that user's GET Structure.
        /// </summary>
        public void SaveLayout(User u, SaveLayoutContentRequest c)
        {
            if (c?.Id == null || !Fields(c.Id).Any())
            {
                throw new ApiException(404, "ENTITY_UNKNOWN", "No entity " + c?.Id + ".");
            }
            var settings = new XElement("EntitySettings", new XAttribute("id", c.Id),
                string.IsNullOrEmpty(c.Color) ? null : new XAttribute("color", c.Color),
                string.IsNullOrEmpty(c.Icon) ? null : new XAttribute("icon", c.Icon),
                new XElement("Labels", (c.Labels ?? new string[0]).Where(x => !string.IsNullOrEmpty(x)).Select(x => new XElement("L", x))),
                new XElement("Fields", (c.Fields ?? new string[0]).Where(x => !string.IsNullOrEmpty(x)).Select(x => new XElement("F", x))),
                (c.SplitLayouts ?? new SaveLayoutSplitContentRequest[0]).Where(s => s?.Id != null).Select(s => new XElement("SplitLayout", new XAttribute("id", s.Id),
                    string.IsNullOrEmpty(s.Color) ? null : new XAttribute("color", s.Color),
                    string.IsNullOrEmpty(s.Icon) ? null : new XAttribute("icon", s.Icon))));
            if (!Layouts.TryGetValue(u.Id, out var mine))
            {
                Layouts[u.Id] = mine = new Dictionary<string, XElement>();
            }
            mine[c.Id] = settings;
        }

        /// <summary>
        /// GET Structure for a user: the seed's Structure with that user's saved layouts.
        /// </summary>
        public XElement StructureFor(User u)
        {
            var root = new XElement(Structure);
            if (Layouts.TryGetValue(u.Id, out var mine))
            {
                var settings = root.Element("Settings");
                foreach (var layout in mine)
                {
                    var seeded = settings.Elements("EntitySettings").FirstOrDefault(e => (string)e.Attribute("id") == layout.Key);
                    if (seeded != null)
                    {
                        seeded.ReplaceWith(new XElement(layout.Value));
                    }
                    else
                    {
                        settings.Add(new XElement(layout.Value));
                    }
                }
            }
            return root;
        }
    }
}
