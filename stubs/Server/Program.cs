// Stand-in of the school's server: the calls of the app's Refit interface (KidsBook.WebAPI.IWebAPI),
// answered from the store. Start: dotnet Server.dll --urls http://127.0.0.1:5080
//   [--data seed.json] [--latest-version N] [--min-version N] [--admin-message TEXT]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Server;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();

var config = app.Configuration;
var store = new Store(config["data"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
if (config["latest-version"] != null)
{
    store.LatestVersion = int.Parse(config["latest-version"]);
}
if (config["min-version"] != null)
{
    store.MinVersion = int.Parse(config["min-version"]);
}
if (config["admin-message"] != null)
{
    store.AdminMessage = config["admin-message"];
}

// One line per request; a body that is not the JSON expected is a 400.
app.Use(async (context, next) =>
{
    try
    {
        await next();
    }
    catch (JsonException e)
    {
        context.Response.StatusCode = 400;
        context.Response.ContentType = "text/plain; charset=utf-8";
        await context.Response.WriteAsync("Datos incorrectos: " + e.Message);
    }
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {context.Request.Method} {context.Request.Path}{context.Request.QueryString} -> {context.Response.StatusCode}");
});

// Every /api call but the sign-in needs a known token.
app.Use(async (context, next) =>
{
    var path = context.Request.Path;
    if (path.StartsWithSegments("/api") && !path.Equals("/api/token"))
    {
        string header = context.Request.Headers.Authorization;
        Teacher teacher = header != null && header.StartsWith("Bearer ") ? store.TeacherOf(header.Substring(7).Trim()) : null;
        if (teacher == null)
        {
            context.Response.StatusCode = 401;
            context.Response.ContentType = "text/plain; charset=utf-8";
            await context.Response.WriteAsync("Sesión caducada");
            return;
        }
        context.Items["teacher"] = teacher;
    }
    await next();
});

static Teacher Me(HttpContext context) => (Teacher)context.Items["teacher"];
static IResult Answer(object value) => Results.Json(value, Json.Options);
static IResult Text(string text, int status) => Results.Text(text, "text/plain; charset=utf-8", null, status);
static IResult Download(StoredFile file) => file == null ? Results.NotFound() : Results.Bytes(file.Bytes, file.ContentType);
static async Task<T> Body<T>(HttpContext context) =>
    await JsonSerializer.DeserializeAsync<T>(context.Request.Body, Json.Options) ?? throw new JsonException("Sin datos");

app.MapPost("/api/token", async Task<IResult> (HttpContext context) =>
{
    var signIn = await Body<SignIn>(context);
    string token = signIn == null ? null : store.SignIn(signIn.Username, signIn.Password);
    return token == null ? Text("Usuario o contraseña incorrectos", 401) : Answer(token);
});

app.MapGet("/api/teacher", (HttpContext context) => Answer(Me(context)));

app.MapPost("/api/teacher/status", async Task<IResult> (HttpContext context) =>
{
    var status = await Body<SyncStatus>(context) ?? new SyncStatus();
    Console.WriteLine($"  dispositivo {status.DeviceInfo} (SO {status.OS}), versión {status.AppVersion}");
    return Answer(store.TeacherStatus(Me(context), status));
});

app.MapPost("/api/reports/status", async Task<IResult> (HttpContext context) =>
    Answer(store.ReportsStatus(Me(context), await Body<Dictionary<string, string>>(context))));

app.MapPost("/api/reports", async Task<IResult> (HttpContext context) =>
    Answer(store.SendReports(Me(context), await Body<Report[]>(context), context.Request.Query["status"])));

app.MapGet("/api/students/{id:int}/photo", (HttpContext context, int id) =>
{
    byte[] photo = store.GetPhoto(Me(context), id);
    return photo == null ? Results.NotFound() : Results.Bytes(photo, "image/jpeg");
});

app.MapPut("/api/students/{id:int}/photo", async Task<IResult> (HttpContext context, int id) =>
    Answer(store.SetPhoto(Me(context), id, await Body<byte[]>(context))));

app.MapGet("/api/students/{id:int}/kidcode", (HttpContext context, int id) =>
{
    var code = store.KidCode(Me(context), id);
    return code == null ? Results.NotFound() : Answer(code);
});

app.MapGet("/api/students/{id:int}/statistics", (HttpContext context, int id) =>
{
    var statistics = store.Statistics(Me(context), id);
    return statistics == null ? Results.NotFound() : Answer(statistics);
});

app.MapPut("/api/students/{id:int}/notes", async Task<IResult> (HttpContext context, int id) =>
{
    var form = await context.Request.ReadFormAsync();
    return Answer(store.SetNotes(Me(context), id, form["notes"], form["comments"]));
});

app.MapPut("/api/groups/{id:int}/activity", async Task<IResult> (HttpContext context, int id) =>
{
    var form = await context.Request.ReadFormAsync();
    return Answer(store.SetActivity(Me(context), id, form["activity"]));
});

app.MapGet("/api/documents/{id:int}", (HttpContext context, int id) => Download(store.DocumentFile(Me(context), id)));

app.MapPost("/api/documents", async Task<IResult> (HttpContext context) =>
    Answer(store.AddDocument(Me(context), await Body<Document>(context))));

app.MapPut("/api/documents", async Task<IResult> (HttpContext context) =>
    Answer(store.UpdateDocument(Me(context), await Body<Document>(context))));

app.MapDelete("/api/documents/{id:int}", (HttpContext context, int id) => Answer(store.RemoveDocument(Me(context), id)));

app.MapPost("/api/events", async Task<IResult> (HttpContext context) =>
    Answer(store.SetEvent(Me(context), await Body<CalendarEvent>(context))));

app.MapPost("/api/menus", async Task<IResult> (HttpContext context) =>
    Answer(store.SetMenu(Me(context), await Body<FoodMenu>(context))));

app.MapPost("/api/teacher/times", (HttpContext context) =>
{
    double? coordinate(string name) =>
        double.TryParse(context.Request.Query[name], NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : null;
    bool entry = bool.TryParse(context.Request.Query["entry"], out bool e) && e;
    string refused = store.RegisterTime(Me(context), entry, coordinate("latitude"), coordinate("longitude"));
    return refused == null ? Answer(true) : Text(refused, 403);
});

app.MapGet("/api/messages", (HttpContext context) =>
{
    int since = int.TryParse(context.Request.Query["since"], out int s) ? s : 0;
    int? student = int.TryParse(context.Request.Query["student"], out int p) ? p : null;
    return Answer(store.NewMessages(Me(context), since, student));
});

app.MapPost("/api/messages", async Task<IResult> (HttpContext context) =>
    Answer(store.SendMessage(Me(context), await Body<Message>(context), null)));

app.MapPost("/api/messages/file", async Task<IResult> (HttpContext context) =>
{
    var form = await context.Request.ReadFormAsync();
    var message = JsonSerializer.Deserialize<Message>(form["message"].ToString(), Json.Options);
    StoredFile file = null;
    var upload = form.Files.GetFile("file");
    if (upload != null)
    {
        using (var bytes = new MemoryStream())
        {
            await upload.CopyToAsync(bytes);
            file = new StoredFile(bytes.ToArray(), string.IsNullOrEmpty(upload.ContentType) ? "application/octet-stream" : upload.ContentType);
        }
    }
    return Answer(store.SendMessage(Me(context), message, file));
});

app.MapGet("/api/messages/{id:int}/file", (HttpContext context, int id) => Download(store.MessageFile(Me(context), id)));

app.MapDelete("/api/messages/{id:int}", (HttpContext context, int id) =>
{
    switch (store.DeleteMessage(Me(context), id))
    {
        case DeleteResult.Deleted:
            return Answer(true);
        case DeleteResult.Forbidden:
            return Text("No tiene permiso para borrar este mensaje", 403);
        default:
            return Text("El mensaje no existe", 404);
    }
});

// Not a call of the teacher's app: the families' app, stood in, writing to a pupil's teacher,
// so a test can make a new message arrive. No sign-in. Body {"S": pupil ID, "C": text, "N": sender}.
app.MapPost("/family/messages", async Task<IResult> (HttpContext context) =>
{
    int id = store.FamilyMessage(await Body<FamilyMessage>(context));
    return id < 0 ? Text("El alumno no existe", 404) : Answer(id);
});

await app.StartAsync();
Console.WriteLine("Servidor del colegio (stand-in) escuchando en " + string.Join(", ", app.Urls));
await app.WaitForShutdownAsync();
