// Stand-in for the servers the program talks to: starts each one on 127.0.0.1 at the port its setting names.
using Seltevel.Servers;

int logPort = 5100, webPort = 5000, roomPort = 5200, imagePort = 5300;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    switch (args[i])
    {
        case "--log-port": logPort = int.Parse(args[i + 1]); break;
        case "--web-port": webPort = int.Parse(args[i + 1]); break;
        case "--room-port": roomPort = int.Parse(args[i + 1]); break;
        case "--image-port": imagePort = int.Parse(args[i + 1]); break;
        default: Console.Error.WriteLine($"unknown setting {args[i]}"); return 2;
    }
}

using var collector = new LogCollector(logPort);
collector.Received += record => Console.WriteLine(record);
Console.WriteLine($"log collector on 127.0.0.1:{collector.Port}");
using var webApi = new MinezaWebApi(webPort, roomPort);
using var rooms = new RoomServer(roomPort, webApi);
webApi.RoomPort = rooms.Port;
rooms.Logged += Console.WriteLine;
Console.WriteLine($"MINEZA web API on {webApi.Address}, room server on 127.0.0.1:{rooms.Port}");
using var images = new ImageServer(imagePort);
Console.WriteLine($"images on {images.Address}");
await webApi.WaitForShutdownAsync();
return 0;
