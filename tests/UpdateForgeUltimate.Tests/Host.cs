using System.Runtime.CompilerServices;

// The tests share environment variables, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UpdateForgeUltimate.Tests;

/// <summary>
/// A fresh Windows host for one test: the folder where stubs/bin's programs read their answers and
/// log their calls, and the folder behind the registry stand-in.
/// </summary>
public sealed class Host
{
    public readonly string Folder = Directory.CreateTempSubdirectory("updateforge-host").FullName;
    public readonly string RegistryFolder = Directory.CreateTempSubdirectory("updateforge-registry").FullName;

    public Host()
    {
        Environment.SetEnvironmentVariable("UPDATEFORGE_HOST", Folder);
        Environment.SetEnvironmentVariable("UPDATEFORGE_REGISTRY", RegistryFolder);
    }

    /// <summary>SettingsStore fixes its paths once, so its data folder is set before any test runs.</summary>
    [ModuleInitializer]
    internal static void Start()
    {
        Environment.SetEnvironmentVariable("UPDATEFORGE_DATA", Directory.CreateTempSubdirectory("updateforge-data").FullName);
        var dir = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "stubs", "bin"))) dir = Path.GetDirectoryName(dir)!;
        Environment.SetEnvironmentVariable("PATH", Path.Combine(dir, "stubs", "bin") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
    }

    public void Answer(string program, string output, int exit = 0)
    {
        File.WriteAllText(Path.Combine(Folder, program + ".out"), output);
        File.WriteAllText(Path.Combine(Folder, program + ".exit"), exit.ToString());
    }

    public void Key(string path, params (string Name, string Value)[] values)
    {
        var key = Directory.CreateDirectory(Path.Combine(RegistryFolder, path.Replace('\\', '/'))).FullName;
        foreach (var (name, value) in values) File.WriteAllText(Path.Combine(key, name), value);
    }

    public string[] Calls => File.Exists(Path.Combine(Folder, "calls.log")) ? File.ReadAllLines(Path.Combine(Folder, "calls.log")) : [];
}
