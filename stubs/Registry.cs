/*
 * Stand-in for the Windows registry (the members of Microsoft.Win32 that the program calls), for
 * running the program's non-UI code on Linux in tests; the program itself uses the real registry
 * on Windows. A key is a folder under HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER in the folder that
 * UPDATEFORGE_REGISTRY names, its backslash path mapped to subfolders; a value is a file in its
 * key's folder holding the value's text. The registry view is ignored.
 */
namespace Microsoft.Win32;

public enum RegistryHive { CurrentUser, LocalMachine }
public enum RegistryView { Registry64, Registry32 }

public static class Registry
{
    public static RegistryKey LocalMachine => RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
    public static RegistryKey CurrentUser => RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
}

public sealed class RegistryKey : IDisposable
{
    private readonly string folder;
    private RegistryKey(string folder) => this.folder = folder;

    public static RegistryKey OpenBaseKey(RegistryHive hive, RegistryView view) =>
        new(Path.Combine(Environment.GetEnvironmentVariable("UPDATEFORGE_REGISTRY")!, hive == RegistryHive.LocalMachine ? "HKEY_LOCAL_MACHINE" : "HKEY_CURRENT_USER"));

    public RegistryKey? OpenSubKey(string name, bool writable = false)
    {
        var path = Path.Combine(folder, name.Replace('\\', '/'));
        return Directory.Exists(path) ? new(path) : null;
    }

    public string[] GetSubKeyNames() => Directory.GetDirectories(folder).Select(Path.GetFileName).ToArray()!;
    public object? GetValue(string name) => File.Exists(ValueFile(name)) ? File.ReadAllText(ValueFile(name)) : null;
    public void SetValue(string name, object value) => File.WriteAllText(ValueFile(name), value.ToString());

    public void DeleteValue(string name, bool throwOnMissing)
    {
        if (throwOnMissing && !File.Exists(ValueFile(name))) throw new ArgumentException("No value exists with that name.", nameof(name));
        File.Delete(ValueFile(name));
    }

    private string ValueFile(string name) => Path.Combine(folder, name);

    public void Dispose() { }
}
