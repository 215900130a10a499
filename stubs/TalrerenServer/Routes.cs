// Stand-in for the app's remote web API (not here): its V1 routes, the session check and the ETag/304 rules (server-api.md §1.5, §2.2, §4).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Talreren.App.Core.WsModel;

namespace TalrerenServer
{
    public static class Routes
    {
        const string Xml = "text/xml; charset=utf-8";
        static readonly StringComparison IgnoreCase = StringComparison.OrdinalIgnoreCase;

        public static void Map(WebApplication app, Store store)
        {
            app.Use(async (ctx, next) =>
            {
                try
                {
                    await next(ctx);
                }
                catch (ApiException e)
                {
                    await Error(ctx, e.Status, e.Key, e.Message);
                }
                catch (Exception e) when (!ctx.Response.HasStarted)
                {
                    await Error(ctx, 500, "SERVER", e.Message);
                }
            });

            // Without a session: sign-in, registration, app config and language files.
            app.MapPost("/Session", async ctx =>
            {
                var (req, _) = await Read<ConnectionRequest>(ctx);
                LoginResponse res;
                lock (store.Gate)
                {
                    var user = !string.IsNullOrEmpty(req.Token)
                        ? store.Users.FirstOrDefault(u => u.Token != null && u.Token == req.Token)
                        : store.Users.FirstOrDefault(u => string.Equals(u.Login, req.Username?.Trim(), IgnoreCase) && u.Password == req.Password);
                    if (user == null)
                    {
                        throw new ApiException(401, "AUTH_INVALID", "Invalid login or password.");
                    }
                    var id = Guid.NewGuid().ToString("N");
                    store.AddSession(id, user);
                    res = new LoginResponse { ContractID = id, UserID = user.Id, SessionExpiration = user.Expiration };
                }
                await Send(ctx, Writers.Dto(res));
            });
            app.MapPost("/Register", async ctx =>
            {
                var (req, _) = await Read<RegisterRequest>(ctx);
                var login = req.Username?.Trim();
                if (string.IsNullOrEmpty(login) || string.IsNullOrEmpty(req.Password))
                {
                    throw new ApiException(400, "REGISTER_INVALID", "An e-mail and a password are required.");
                }
                lock (store.Gate)
                {
                    if (store.Users.Any(u => string.Equals(u.Login, login, IgnoreCase)))
                    {
                        throw new ApiException(409, "REGISTER_EXISTS", "This e-mail is already registered.");
                    }
                    var id = new string(login.Select(c => char.IsAsciiLetterOrDigit(c) || c == '.' || c == '-' ? c : '_').ToArray());
                    while (store.Users.Any(u => u.Id == id))
                    {
                        id += "_";
                    }
                    store.Users.Add(new User { Login = login, Password = req.Password, Id = id });
                }
                await Send(ctx, Writers.Dto(new EmptyResponse()));
            });
            // The languages are the files Localization/<iso>.xml, each with the hash of its content; a
            // file is sent as is, and a three-letter id finds its two-letter file (fra: fr.xml).
            app.MapGet("/AppConfig", ctx =>
            {
                var config = new DynamicAppConfig();
                config.Languages.AddRange(LanguageFiles(store).Select(f => new Language { Iso = Path.GetFileNameWithoutExtension(f), Hash = Tag(File.ReadAllBytes(f)) }));
                return Send(ctx, Writers.Dto(config));
            });
            app.MapGet("/Localization", ctx =>
            {
                var id = ctx.Request.Query["id"].ToString();
                var files = LanguageFiles(store);
                var file = files.FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), id, IgnoreCase))
                    ?? files.FirstOrDefault(f => id.Length == 3 && id.StartsWith(Path.GetFileNameWithoutExtension(f), IgnoreCase))
                    ?? throw new ApiException(404, "LANGUAGE_UNKNOWN", "No language " + id + ".");
                return Send(ctx, File.ReadAllBytes(file));
            });

            // With a session (header Talreren-Session = LoginResponse.ContractID).
            app.MapGet("/{service}", async ctx =>
            {
                var service = (string)ctx.GetRouteValue("service");
                var query = ctx.Request.Query.ToDictionary(q => q.Key, q => q.Value.ToString(), StringComparer.OrdinalIgnoreCase);
                (byte[] Body, string Type) answer;
                lock (store.Gate)
                {
                    answer = Answer(store, SessionUser(store, ctx), service, query);
                }
                var tag = Tag(answer.Body);
                ctx.Response.Headers.ETag = "\"" + tag + "\"";
                if (ctx.Request.Headers.IfNoneMatch.ToString().Split(',').Any(x => x.Trim().Replace("W/", "").Trim('"') == tag))
                {
                    ctx.Response.StatusCode = StatusCodes.Status304NotModified;
                    return;
                }
                await Send(ctx, answer.Body, answer.Type);
            });
            app.MapPost("/Sync", async ctx =>
            {
                var (req, _) = await Read<ArrayOfQueryItem>(ctx);
                lock (store.Gate)
                {
                    var user = SessionUser(store, ctx);
                    foreach (var item in req.QueryItems ?? new WsQueryItem[0])
                    {
                        var query = (item.Parameters ?? new WsQueryItemParameter[0]).Where(p => p?.Key != null).GroupBy(p => p.Key, StringComparer.OrdinalIgnoreCase)
                            .ToDictionary(g => g.Key, g => string.Join(",", g.Select(p => p.Value)), StringComparer.OrdinalIgnoreCase);
                        try
                        {
                            item.Hash = Tag(Answer(store, user, item.Service?.Trim('/') ?? "", query).Body);
                        }
                        catch (ApiException)
                        {
                            item.Hash = null;
                        }
                    }
                }
                await Send(ctx, Writers.Dto(req));
            });
            app.MapPost("/Favorite", async ctx =>
            {
                var (req, _) = await Read<ArrayOfFavorite>(ctx);
                lock (store.Gate)
                {
                    store.AddFavorites(SessionUser(store, ctx), req.GetUidArray());
                }
                await Send(ctx, Writers.Dto(new EmptyResponse()));
            });
            app.MapPut("/Favorite", async ctx =>
            {
                var (req, _) = await Read<ArrayOfFavorite>(ctx);
                lock (store.Gate)
                {
                    store.ReorderFavorites(SessionUser(store, ctx), req.GetUidArray());
                }
                await Send(ctx, Writers.Dto(new EmptyResponse()));
            });
            app.MapDelete("/Favorite/{uid}", ctx =>
            {
                lock (store.Gate)
                {
                    store.FavoritesOf(SessionUser(store, ctx)).Remove((string)ctx.GetRouteValue("uid"));
                }
                return Send(ctx, Writers.Dto(new EmptyResponse()));
            });
            app.MapPost("/Formular", async ctx =>
            {
                var (req, body) = await Read<SaveFormRequest>(ctx);
                string uid;
                lock (store.Gate)
                {
                    uid = store.SaveForm(SessionUser(store, ctx), req.Content, body);
                }
                await Send(ctx, Writers.Dto(new SaveFormResponse { Uid = uid }));
            });
            app.MapPost("/Layout", async ctx =>
            {
                var (req, _) = await Read<SaveLayoutRootRequest>(ctx);
                lock (store.Gate)
                {
                    store.SaveLayout(SessionUser(store, ctx), req.Content);
                }
                await Send(ctx, Writers.Dto(new EmptyResponse()));
            });
            app.MapPost("/Firebase", async ctx =>
            {
                var (req, _) = await Read<FirebaseRegistrationTokenRequest>(ctx);
                if (string.IsNullOrWhiteSpace(req.Value))
                {
                    throw new ApiException(400, "TOKEN_EMPTY", "The notification token is empty.");
                }
                lock (store.Gate)
                {
                    store.NotificationTokens[SessionUser(store, ctx).Id] = req.Value;
                }
                await Send(ctx, Writers.Dto(new EmptyResponse()));
            });
            app.MapPost("/Purchase", async ctx =>
            {
                var (req, _) = await Read<PurchaseRequest>(ctx);
                lock (store.Gate)
                {
                    var user = SessionUser(store, ctx);
                    var record = store.Find(req.Uid) ?? throw new ApiException(404, "RECORD_UNKNOWN", "No record " + req.Uid + ".");
                    if (!Billing.AnswerPaid)
                    {
                        throw new ApiException(402, "UNPAID", "The payment was not made: the content stays locked.");
                    }
                    if (!store.Purchases.TryGetValue(user.Id, out var bought))
                    {
                        store.Purchases[user.Id] = bought = new HashSet<string>();
                    }
                    bought.Add(record.Uid);
                }
                await Send(ctx, Writers.Dto(new EmptyResponse()));
            });
            app.MapFallback(ctx => throw new ApiException(404, "ROUTE_UNKNOWN", "No route " + ctx.Request.Method + " " + ctx.Request.Path + "."));
        }

        /// <summary>
        /// The body of a cacheable GET (Structure, Form, Favorite, Document, Image, Pdf); POST Sync
        /// hashes the same bodies.
        /// </summary>
        static (byte[] Body, string Type) Answer(Store store, User user, string service, Dictionary<string, string> query)
        {
            string Q(string key) => query.TryGetValue(key, out var v) ? v : null;
            Record Need(string uid) => store.Find(uid) ?? throw new ApiException(404, "RECORD_UNKNOWN", "No record " + uid + ".");
            switch (service.ToLowerInvariant())
            {
                case "structure":
                    return (Writers.Element(store.StructureFor(user)), Xml);
                case "favorite":
                    return (Writers.Dto(new ArrayOfFavorite { Favorites = store.FavoritesOf(user).Select(x => new WsFavorite { Uid = x }).ToArray() }), Xml);
                case "form":
                    return (Form(store, user, Q), Xml);
                case "document":
                    var record = Need(Q("uid"));
                    if (record.Document == null)
                    {
                        throw new ApiException(404, "DOCUMENT_UNKNOWN", "No document for " + record.Uid + ".");
                    }
                    if (store.DocumentDisabled(user, record))
                    {
                        throw new ApiException(403, "LOCKED", "This document must be bought first.");
                    }
                    return (Writers.DocumentBytes(record), (string)record.Document.Attribute("mime"));
                case "image":
                    var owner = Need(Q("uid"));
                    var image = owner.Values.Where(v => store.FieldType(owner.Entity, v.Key) == "image").Select(v => FromBase64(v.Value)).FirstOrDefault(b => b != null)
                        ?? throw new ApiException(404, "IMAGE_UNKNOWN", "No image for " + owner.Uid + ".");
                    return (image, image.Length > 0 && image[0] == 0x89 ? "image/png" : "image/jpeg");
                case "pdf":
                    var subject = Need(Q("uid"));
                    var template = store.Structure.Element("PdfEntities").Elements("PdfEntity")
                        .FirstOrDefault(p => (string)p.Attribute("entityId") == subject.Entity && (string)p.Attribute("template") == Q("template"))
                        ?? throw new ApiException(404, "TEMPLATE_UNKNOWN", "No template " + Q("template") + " for " + subject.Uid + ".");
                    var lines = store.Sheet(subject).ToList();
                    var title = (string)template.Attribute("label") + " " + subject.Uid;
                    switch (Q("format")?.ToLowerInvariant() ?? "pdf")
                    {
                        case "pdf":
                            return (Writers.Pdf(title, lines), "application/pdf");
                        case "docx":
                            return (Writers.Docx(title, lines), "application/vnd.openxmlformats-officedocument.wordprocessingml.document");
                    }
                    throw new ApiException(400, "FORMAT_UNKNOWN", "No format " + Q("format") + " (pdf or docx).");
                default:
                    throw new ApiException(404, "ROUTE_UNKNOWN", "No route " + service + ".");
            }
        }

        /// <summary>
        /// GET Form, told apart by its parameter names: uid (mind map), id (record id or trace
        /// code, as a mind map), fId (shortcut or pick list), latitude.. (map area), query (search).
        /// </summary>
        static byte[] Form(Store store, User user, Func<string, string> q)
        {
            if (q("uid") != null || q("id") != null)
            {
                var root = q("uid") != null ? store.Find(q("uid")) : store.Records.FirstOrDefault(r => r.Id == q("id") || string.Equals(r.Trace, q("id"), IgnoreCase));
                if (root == null)
                {
                    throw new ApiException(404, "RECORD_UNKNOWN", "No record " + (q("uid") ?? q("id")) + ".");
                }
                return Writers.Data(store, user, null, store.Tree(user, root));
            }
            if (q("fId") != null)
            {
                return Writers.Data(store, user, store.Portfolio(q("fId")) ?? throw new ApiException(404, "SHORTCUT_UNKNOWN", "No shortcut or entity " + q("fId") + "."));
            }
            var area = new[] { "latitude", "longitude", "deltaLatitude", "deltaLongitude" };
            if (area.Any(k => q(k) != null))
            {
                var v = area.Select(k => double.TryParse(q(k), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : double.NaN).ToArray();
                if (v.Any(double.IsNaN))
                {
                    throw new ApiException(400, "AREA_INVALID", "latitude, longitude, deltaLatitude and deltaLongitude are all needed as numbers.");
                }
                return Writers.Data(store, user, store.Geo(v[0], v[1], Math.Abs(v[2]), Math.Abs(v[3])));
            }
            if (q("query") != null || q("entity") != null || q("country") != null)
            {
                return Writers.Data(store, user, store.Search(q("query"), q("entity"), q("country")));
            }
            return Writers.Data(store, user, new Record[0]);
        }

        static User SessionUser(Store store, HttpContext ctx)
        {
            return store.Session(ctx.Request.Headers["Talreren-Session"].ToString().Trim())
                ?? throw new ApiException(401, "SESSION_INVALID", "Please sign in.");
        }

        static async Task<(T, string)> Read<T>(HttpContext ctx)
        {
            var body = await new StreamReader(ctx.Request.Body, Encoding.UTF8).ReadToEndAsync();
            try
            {
                using (var reader = XmlReader.Create(new StringReader(body), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    return ((T)new XmlSerializer(typeof(T)).Deserialize(reader), body);
                }
            }
            catch (InvalidOperationException)
            {
                throw new ApiException(400, "BODY_INVALID", "The body is not a " + typeof(T).Name + " document.");
            }
        }

        static string[] LanguageFiles(Store store)
        {
            var folder = Path.Combine(store.Folder, "Localization");
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.xml").OrderBy(f => f, StringComparer.Ordinal).ToArray() : new string[0];
        }

        static byte[] FromBase64(string s)
        {
            try
            {
                return Convert.FromBase64String(s);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        static string Tag(byte[] body)
        {
            return Convert.ToHexString(MD5.HashData(body)).Substring(0, 16).ToLowerInvariant();
        }

        static Task Error(HttpContext ctx, int status, string key, string message)
        {
            ctx.Response.Clear();
            return Send(ctx, Writers.Dto(new ErrorResponse { Errors = new[] { new WsError { Key = key, Value = message } } }), Xml, status);
        }

        static Task Send(HttpContext ctx, byte[] body, string type = Xml, int status = StatusCodes.Status200OK)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength = body.Length;
            return ctx.Response.Body.WriteAsync(body, 0, body.Length);
        }
    }
}
