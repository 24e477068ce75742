using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs stubs/Hub as the README starts it, types lines into it and reads back what it prints.
public sealed class HubStandIn : IDisposable
{
    public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
    private readonly Process _process;
    private readonly BlockingCollection<string> _lines = new BlockingCollection<string>();

    public HubStandIn()
    {
        _process = Process.Start(new ProcessStartInfo("dotnet", "stubs/Hub/bin/Debug/net10.0/Hub.dll")
        { WorkingDirectory = Root, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
        _process.OutputDataReceived += (sender, e) => { if (e.Data != null) _lines.Add(e.Data); };
        _process.BeginOutputReadLine();
        Assert.NotNull(WaitFor(20, "listening"));
    }

    public void Type(string line) => _process.StandardInput.WriteLine(line);

    // The next printed line that starts with one of the prefixes, the lines before it skipped;
    // null when none comes within the given seconds.
    public string WaitFor(int seconds, params string[] prefixes)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        string line;
        while (_lines.TryTake(out line, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds)))
            if (prefixes.Any(line.StartsWith)) return line;
        return null;
    }

    public void Dispose()
    {
        _process.Kill();
        _process.WaitForExit();
    }
}
