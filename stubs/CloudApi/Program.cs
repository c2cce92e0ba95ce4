// Stand-in for the cloud API server. It answers the app's posthandler.ashx actions from apps.json (keyed
// by AppCode, read on each request) and serves the update packages of apk/.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace CloudApi
{
    public class Program
    {
        public const string Url = "http://127.0.0.1:15084";

        public static void Main(string[] args)
        {
            CreateApp(args).Run();
        }

        public static WebApplication CreateApp(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (!args.Any(a => a.StartsWith("--urls")))
            {
                builder.WebHost.UseUrls(Url);
            }
            var app = builder.Build();
            // --data names the data file; the packages lie in apk/ beside it
            string data = builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "apps.json");
            string root = Path.GetDirectoryName(Path.GetFullPath(data));
            app.MapGet("/apk/{file}", (string file) =>
            {
                string path = Path.Combine(root, "apk", Path.GetFileName(file));
                return File.Exists(path) ? Results.File(path, "application/vnd.android.package-archive") : Results.NotFound();
            });
            app.MapGet("/{**path}", (string path, string action, string AppCode, HttpRequest request) =>
            {
                if (!path.EndsWith("posthandler.ashx"))
                {
                    return Results.NotFound();
                }
                var apps = JsonNode.Parse(File.ReadAllText(data));
                JsonNode found = AppCode == null ? null : apps[AppCode];
                if (action == "GetAppMenu")
                {
                    if (found == null)
                    {
                        return Results.Json(new { state = "error", message = "unknown AppCode: " + AppCode });
                    }
                    return Results.Json(new { state = "success", data = found["menu"] });
                }
                if (action == "GetApk")
                {
                    string file = (string)found?["apk"]?["file"];
                    return Results.Json(new
                    {
                        version = file == null ? "" : (string)found["apk"]["version"],
                        url = file == null ? "" : "http://" + request.Host + "/apk/" + file
                    });
                }
                return Results.Json(new { state = "error", message = "unknown action: " + action });
            });
            return app;
        }
    }
}
