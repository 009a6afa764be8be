using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

// Starts the game-server stand-in (stubs/Server) on free local ports for the tests that talk to it, and pumps the
// engine's frame loop so the client's callbacks (posted to the main thread) run.
public sealed class GameServerFixture : IDisposable
{
    Process m_Server;
    public readonly int Port, PatchPort, UdpPort;
    public readonly string DataDir = Path.Combine(Path.GetTempPath(), "program-server-" + Guid.NewGuid().ToString("N"));

    public GameServerFixture()
    {
        // Asking for port 0 lets the system choose an unused port. FreePort closes it again so the
        // server can bind it.
        Port = FreePort(); PatchPort = FreePort(); UdpPort = FreePort();
        Start();
    }

    /// <summary>The server stops and starts again on its ports with its data.</summary>
    public void Restart()
    {
        m_Server.Kill();
        // Waiting for exit lets the old process let go of its ports before the new one starts on
        // them.
        m_Server.WaitForExit();
        Start();
    }

    void Start()
    {
        var psi = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Server.dll"))
        {
            RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
        };
        psi.Environment["PROGRAM_SERVER_PORT"] = Port.ToString();
        psi.Environment["PROGRAM_PATCH_PORT"] = PatchPort.ToString();
        psi.Environment["PROGRAM_UDP_PORT"] = UdpPort.ToString();
        psi.Environment["PROGRAM_SERVER_DATA"] = DataDir;
        m_Server = Process.Start(psi);
        var ready = new ManualResetEventSlim();
        // The server counts as ready at the first stdout line starting with "game server on".
        m_Server.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("game server on")) ready.Set(); };
        m_Server.BeginOutputReadLine();
        // Both redirected streams are read, so neither pipe fills up and stalls the server.
        m_Server.BeginErrorReadLine();
        // Give up if the server is not ready within 30 s.
        if (!ready.Wait(30000)) throw new InvalidOperationException("the server did not start");
    }

    internal static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int p = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return p;
    }

    /// <summary>Runs frames until the task ends (the client's callbacks run inside the frame, as in the game).</summary>
    public static T Pump<T>(Task<T> task, int timeoutMs = 10000)
    {
        var sw = Stopwatch.StartNew();
        while (!task.IsCompleted && sw.ElapsedMilliseconds < timeoutMs)
        {
            // One frame of 1/60 s per pass runs the callbacks the client posted.
            EngineLoop.RunFrame(1f / 60f);
            // The short sleep gives the network threads time to finish the task.
            Thread.Sleep(2);
        }
        if (!task.IsCompleted) throw new TimeoutException();
        return task.Result;
    }

    public void Dispose()
    {
        // Kill can throw if the process has already exited; disposing must still happen.
        try { m_Server.Kill(); } catch { }
        m_Server.Dispose();
    }
}
