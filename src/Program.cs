using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

class Program
{
    static void Main(string[] args)
    {
        Console.WriteLine("Belnetro Quick Support");

        string tempDir = Path.Combine(
            Path.GetTempPath(),
            "BelnetroQuickSupport"
        );

        Directory.CreateDirectory(tempDir);

        string exePath = Path.Combine(
            tempDir,
            "rustdesk.exe"
        );

        Assembly asm = Assembly.GetExecutingAssembly();

        Console.WriteLine("Embedded resources:");

        foreach (var r in asm.GetManifestResourceNames())
        {
            Console.WriteLine("  " + r);
        }

        string resourceName =
            asm.GetManifestResourceNames()
               .Single(name =>
                   name.EndsWith(
                       ".rustdesk.exe",
                       StringComparison.OrdinalIgnoreCase
                   )
               );

        using (Stream? resource =
            asm.GetManifestResourceStream(resourceName))
        {
            if (resource == null)
            {
                Console.WriteLine("ERROR: Embedded RustDesk not found.");
                return;
            }

            if (!File.Exists(exePath) ||
                !MatchesResource(exePath, resource))
            {
                Console.WriteLine("Extracting RustDesk...");

                resource.Position = 0;

                using FileStream output =
                    File.Create(exePath);

                resource.CopyTo(output);
            }
        }

        string config = "[options]\r\n" +
            "custom-rendezvous-server = 'rendezvous.example'\r\n" +
            "relay-server = 'rendezvous.example'\r\n" +
            "key = 'YOUR_SERVER_PUBLIC_KEY'";

        string configDir = Path.Combine(
            Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData
            ),
            "RustDesk",
            "config"
        );

        Directory.CreateDirectory(configDir);

        string configFile = Path.Combine(
            configDir,
            "RustDesk2.toml"
        );

        File.WriteAllText(configFile, config);

        Console.WriteLine(
            "Belnetro server configuration applied."
        );

        Console.WriteLine("Starting RustDesk...");

        Process.Start(
            new ProcessStartInfo
            {
                FileName = exePath,
                UseShellExecute = true
            }
        );

        Console.WriteLine(
            "RustDesk launched successfully!"
        );
    }

    private static bool MatchesResource(string path, Stream resource)
    {
        byte[] existingHash;
        using (FileStream existing = File.OpenRead(path))
        {
            existingHash = SHA256.HashData(existing);
        }

        resource.Position = 0;
        byte[] expectedHash = SHA256.HashData(resource);
        resource.Position = 0;

        return CryptographicOperations.FixedTimeEquals(
            existingHash,
            expectedHash
        );
    }
}
