/*
 * Runs a minimal SMTP server on a random loopback port in a background thread, answering every
 * command with a fixed reply and storing the body of each DATA section. Tests read Port to point
 * the sender at it, then call WaitForMessage. That method polls the shared Messages list under its
 * lock for about ten seconds and returns the newest entry.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Raldabex.Tests;

/// <summary>本机的小型 SMTP 服务：收下邮件，保存原文。</summary>
public sealed class SmtpListener : IDisposable
{
    /// <summary>
    /// Port 0 lets the OS choose the port, and the Port property reads the bound port after Start.
    /// </summary>
    private readonly TcpListener listener = new(IPAddress.Loopback, 0);
    public List<string> Messages { get; } = new();
    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public SmtpListener()
    {
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    private void Serve()
    {
        // Stopping the listener in Dispose makes AcceptTcpClient throw, and the catch-all then
        // ends the thread quietly.
        try
        {
            while (true)
            {
                // Clients are served one at a time; each connection is disposed after QUIT or end
                // of stream, before the next accept.
                using var client = listener.AcceptTcpClient();
                using var stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.UTF8);
                var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                writer.WriteLine("220 localhost");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string command = line.ToUpperInvariant();
                    if (command.StartsWith("DATA"))
                    {
                        // Body lines are collected up to a line holding only a dot, which ends the
                        // message and is not kept.
                        writer.WriteLine("354 go");
                        var data = new StringBuilder();
                        while ((line = reader.ReadLine()) != null && line != ".") data.AppendLine(line);
                        lock (Messages) Messages.Add(data.ToString());
                        writer.WriteLine("250 ok");
                    }
                    else if (command.StartsWith("QUIT")) { writer.WriteLine("221 bye"); break; }
                    else writer.WriteLine("250 ok");
                }
            }
        }
        catch (Exception) { }
    }

    public string WaitForMessage()
    {
        for (int i = 0; i < 100; i++)
        {
            // Returns Messages[^1], the most recent message, so earlier mail still in the list is
            // never returned.
            lock (Messages) if (Messages.Count > 0) return Messages[^1];
            Thread.Sleep(100);
        }
        throw new TimeoutException("没有收到邮件");
    }

    public void Dispose() => listener.Stop();
}
