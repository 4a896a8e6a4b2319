/*
 * Serves fixed byte arrays over HTTP/1.0 on a loopback port picked by the system, so tests can
 * download real files without a network. The constructor starts listening and runs a background
 * accept loop. Each connection gets its own background thread, which reads the request line, skips
 * the headers up to the blank line, and answers from Files by exact path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// A web server on 127.0.0.1 for the tests: serves the given paths, 404 for the rest. Plain
/// sockets, since the updater's User-Agent header spans two lines, which HttpListener refuses.
/// </summary>
sealed class LoopbackServer : IDisposable
{
    /// <summary>
    /// Port 0 lets the system choose a free port; the constructor reads it back into Url after
    /// Start.
    /// </summary>
    private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
    public readonly string Url;

    public LoopbackServer()
    {
        listener.Start();
        Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
        new Thread(Serve) { IsBackground = true }.Start();
    }

    private void Serve()
    {
        // Dispose stops the listener, which makes AcceptTcpClient throw; the empty catch then ends
        // the loop quietly.
        try
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Answer(client)) { IsBackground = true }.Start();
            }
        }
        catch
        {
        }
    }

    private void Answer(TcpClient client)
    {
        using (client)
        using (NetworkStream stream = client.GetStream())
        {
            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
            // For "GET /files/a.dll HTTP/1.1" the second space-separated token, "/files/a.dll", is
            // the key looked up in Files.
            string path = reader.ReadLine().Split(' ')[1];
            while (reader.ReadLine().Length > 0)
            {
            }
            byte[] body;
            bool found = Files.TryGetValue(path, out body);
            body = body ?? new byte[0];
            // Content-Length together with Connection: close lets the client read the body
            // exactly; an unknown path gets a 404 with an empty body.
            byte[] head = Encoding.ASCII.GetBytes((found ? "HTTP/1.0 200 OK" : "HTTP/1.0 404 Not Found") + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
        }
    }

    public void Dispose()
    {
        listener.Stop();
    }
}
