// Stand-in for the web server the image samples download from: serves a folder's files (a few PNGs) under /images/ on 127.0.0.1.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Seltevel.Servers;

public sealed class ImageServer : IDisposable
{
    readonly WebApplication web;

    public int Port { get; }
    /// <summary>The address the folder's files are under: a file's URL is this and its name.</summary>
    public Uri Address => new($"http://127.0.0.1:{Port}/images/");

    /// <summary>Serves the folder (by default the images that ship beside the program); a missing file is 404.</summary>
    public ImageServer(int port, string folder = null)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        web = builder.Build();
        web.UseStaticFiles(new StaticFileOptions
        {
            FileProvider = new PhysicalFileProvider(Path.GetFullPath(folder ?? Path.Combine(AppContext.BaseDirectory, "images"))),
            RequestPath = "/images",
        });
        web.StartAsync().GetAwaiter().GetResult();
        Port = new Uri(web.Urls.First()).Port;
    }

    public void Dispose() => Task.Run(async () =>
    {
        await web.StopAsync(new CancellationTokenSource(TimeSpan.FromSeconds(1)).Token);
        await web.DisposeAsync();
    }).GetAwaiter().GetResult();
}
