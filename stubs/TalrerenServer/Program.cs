// Stand-in for the app's remote web API (not here): the V1 routes (text/xml) of server-api.md §2.2 on 127.0.0.1, answered from seed.xml and the state kept while it runs (sessions kept in a state folder when one is given).
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using TalrerenServer;

var builder = WebApplication.CreateBuilder(args);
var urls = builder.Configuration["urls"];
if (string.IsNullOrWhiteSpace(urls))
{
    urls = "http://127.0.0.1:5080";
}
if (urls.Split(';').Any(u => !Uri.TryCreate(u.Trim(), UriKind.Absolute, out var uri) || uri.Host != "127.0.0.1"))
{
    Console.Error.WriteLine("TalrerenServer listens on 127.0.0.1 only, e.g. --urls http://127.0.0.1:5080 (given: " + urls + ")");
    return 2;
}
builder.WebHost.UseUrls(urls);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();
var store = new Store(AppContext.BaseDirectory);
// --state <folder>: the sessions handed out are kept there across restarts.
if (!string.IsNullOrWhiteSpace(builder.Configuration["state"]))
{
    store.KeepSessionsIn(builder.Configuration["state"]);
}
Routes.Map(app, store);
app.Run();
return 0;
