// Stand-in for the SLogger log collector: reads SLogger's TCP records and prints each one in SLogger's format.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Seltevel.Servers;

/// <summary>One record as SLogger sends it, with the app and device that sent it.</summary>
public record LogRecord(string AppId, string Uuid, DateTime Time, int Pid, int Tid, char Type, string Tag, string Message)
{
    public override string ToString() => $"{Time:HH:mm:ss.fff} {Type} [{Tag}] {Message}";
}

/// <summary>
/// Listens on 127.0.0.1. A connection opens with Int32 1, the app id and the device id; then each record is
/// byte 1, Int64 ticks, Int32 pid, Int32 tid, char type, string tag, string message, and byte 0 keeps it alive.
/// </summary>
public sealed class LogCollector : IDisposable
{
    readonly TcpListener listener;

    public event Action<LogRecord> Received;

    public LogCollector(int port)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        _ = AcceptLoop(listener, Read);
    }

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    /// <summary>Hands each connection to serve on the thread pool until the listener stops (the TCP stand-ins share it).</summary>
    internal static async Task AcceptLoop(TcpListener listener, Action<TcpClient> serve)
    {
        while (true)
        {
            TcpClient client;
            try { client = await listener.AcceptTcpClientAsync(); }
            catch (ObjectDisposedException) { return; }
            catch (SocketException) { return; }
            _ = Task.Run(() => serve(client));
        }
    }

    void Read(TcpClient client)
    {
        using (client)
        using (var reader = new BinaryReader(client.GetStream(), Encoding.UTF8))
        {
            try
            {
                if (reader.ReadInt32() != 1) return;
                string appId = reader.ReadString(), uuid = reader.ReadString();
                while (true)
                {
                    if (reader.ReadByte() != 1) continue;
                    var record = new LogRecord(appId, uuid, new DateTime(reader.ReadInt64()), reader.ReadInt32(), reader.ReadInt32(),
                        reader.ReadChar(), reader.ReadString(), reader.ReadString());
                    Received?.Invoke(record);
                }
            }
            catch (EndOfStreamException) { }
            catch (IOException) { }
        }
    }

    public void Dispose() => listener.Stop();
}
