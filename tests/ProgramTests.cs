using System.Diagnostics;
using System.Runtime.CompilerServices;
using Xunit;

// Runs the built program as a user does, in a fresh HOME and TMPDIR, with stubs/ first on PATH.
public class ProgramTests
{
    static string Stubs([CallerFilePath] string file = "") =>
        Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file)!, "..", "stubs"));

    static readonly byte[] Client = File.ReadAllBytes(Path.Combine(Stubs(), "rustdesk.exe"));

    readonly string home = Directory.CreateTempSubdirectory().FullName;

    string Copy() => Directory.GetFiles(home, "rustdesk.exe", SearchOption.AllDirectories).Single();

    string Run()
    {
        Directory.CreateDirectory(Path.Combine(home, ".config"));
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Program.dll"))
        {
            RedirectStandardOutput = true
        };
        start.Environment["HOME"] = home;
        start.Environment["TMPDIR"] = home;
        start.Environment.Remove("XDG_CONFIG_HOME");
        start.Environment["PATH"] = Stubs() + ":" + start.Environment["PATH"];
        using Process process = Process.Start(start)!;
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
        return output;
    }

    [Fact]
    public void ExtractsConfiguresAndLaunchesTheClient()
    {
        string output = Run();

        Assert.Equal(Client, File.ReadAllBytes(Copy()));
        string config = File.ReadAllText(Path.Combine(home, ".config", "RustDesk", "config", "RustDesk2.toml"));
        Assert.Contains("custom-rendezvous-server = 'rendezvous.example'", config);
        Assert.Contains("relay-server = 'rendezvous.example'", config);
        Assert.Contains("key = 'YOUR_SERVER_PUBLIC_KEY'", config);
        Assert.Contains("RustDesk launched successfully!", output);
        Assert.Contains("RustDesk stand-in started: " + Copy(), output);
    }

    [Fact]
    public void KeepsAMatchingCopyAndReplacesAnother()
    {
        Run();
        DateTime written = File.GetLastWriteTimeUtc(Copy());

        Assert.DoesNotContain("Extracting RustDesk...", Run());
        Assert.Equal(written, File.GetLastWriteTimeUtc(Copy()));

        File.WriteAllText(Copy(), "other");
        Assert.Contains("Extracting RustDesk...", Run());
        Assert.Equal(Client, File.ReadAllBytes(Copy()));
    }
}
