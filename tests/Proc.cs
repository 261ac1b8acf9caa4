/*
 * Starts a dll under the test output directory with dotnet as a child process and collects its
 * stdout and stderr lines into one list, guarded by a lock because the read events arrive on other
 * threads. Tests write console lines with Send and poll the collected output with WaitFor. Dispose
 * kills the whole process tree if it is still running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

/// <summary>The start or the master server run as its users run it, driven through its console.</summary>
sealed class Proc : IDisposable
{
    readonly Process process;
    readonly List<string> output = new List<string>();

    Proc(string dll, params string[] args)
    {
        // Standard input is redirected so that Send can write to it, and the working directory is
        // the test output directory, where the dlls are.
        var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = AppContext.BaseDirectory };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, dll));
        foreach (string a in args) info.ArgumentList.Add(a);
        process = Process.Start(info);
        // A null Data marks the end of a stream. Both streams feed one list, so lines are kept in
        // the order they arrive.
        DataReceivedEventHandler keep = (s, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
        process.OutputDataReceived += keep;
        process.ErrorDataReceived += keep;
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    public static Proc Player(params string[] args) => new Proc("Player.dll", args);
    public static Proc Master(int port) => new Proc("MasterServer.dll", port.ToString());

    public static int FreePort()
    {
        // Port 0 lets the system choose a free loopback port. The listener is stopped before the
        // port number is returned so that the caller can bind to it.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>
    /// The lines are joined under the lock, so the result is a snapshot.
    /// </summary>
    public string Log { get { lock (output) return string.Join("\n", output); } }

    public void Send(params string[] lines)
    {
        foreach (string line in lines)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
            // Each line is followed by a 150 ms pause before the next one is written.
            Thread.Sleep(150);
        }
    }

    /// <summary>Waits until the output holds the text the given number of times; returns the line.</summary>
    public string WaitFor(string text, int seconds = 30, int times = 1)
    {
        var clock = Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < seconds)
        {
            lock (output)
            {
                string[] found = output.Where(l => l.Contains(text)).ToArray();
                // Matching is by substring. With times 2 this returns the second matching line,
                // counted over the whole log.
                if (found.Length >= times) return found[times - 1];
            }
            Thread.Sleep(50);
        }
        // Assert.Fail throws, so the return below is never reached.
        Assert.Fail("'" + text + "' not seen in " + seconds + " s; output:\n" + Log);
        return null;
    }

    /// <summary>
    /// Returns false if the process is still running when the timeout ends.
    /// </summary>
    public bool Exits(int seconds) => process.WaitForExit(seconds * 1000);

    public void Dispose()
    {
        if (!process.HasExited) process.Kill(true);
        process.Dispose();
    }
}
