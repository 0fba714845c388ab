/*
 * Tests SettingsStore on the data folder that Host's module initializer fixes before any test
 * runs, and on a fresh Host's registry folder for the startup entry. They cover a settings round
 * trip with a fallback to defaults, the history cap and its order, and writing and deleting the
 * Run value.
 */
namespace UpdateForgeUltimate.Tests;

public class SettingsStoreTests
{
    /// <summary>
    /// Both stores sit directly in DataDirectory, so a test can overwrite settings.json or
    /// history.json by name.
    /// </summary>
    static string DataFile(string name) => Path.Combine(SettingsStore.DataDirectory, name);

    [Fact]
    public void Settings_round_trip_and_a_corrupt_file_gives_defaults()
    {
        SettingsStore.Save(new ForgeSettings { Root = @"C:\packages\apps.json", AlwaysAdmin = true, CloseToTray = false, PetCharacter = "Nova", RefreshMinutes = 30 });
        var loaded = SettingsStore.Load();
        Assert.Equal((@"C:\packages\apps.json", true, false, "Nova", 30), (loaded.Root, loaded.AlwaysAdmin, loaded.CloseToTray, loaded.PetCharacter, loaded.RefreshMinutes));

        // A truncated JSON object; Load must return default settings rather than throw.
        File.WriteAllText(DataFile("settings.json"), "{\"Root\":");
        var defaults = SettingsStore.Load();
        Assert.Equal(("", false, true, "Robot", 5), (defaults.Root, defaults.AlwaysAdmin, defaults.CloseToTray, defaults.PetCharacter, defaults.RefreshMinutes));
    }

    [Fact]
    public void Add_keeps_the_newest_thousand_records_newest_first()
    {
        // Seeds exactly 1000 records, one minute apart, in ascending order: Tool 0 first and Tool
        // 999 last.
        var old = Enumerable.Range(0, 1000).Select(i => new ActionRecord(new DateTime(2026, 1, 1).AddMinutes(i), "Tool " + i, "System", true, "ok")).ToList();
        File.WriteAllText(DataFile("history.json"), System.Text.Json.JsonSerializer.Serialize(old));

        // The new record goes to the front, and the list is cut to 1000 from the tail. That drops
        // Tool 999, which sits last in the seeded order, so Tool 998 ends the list.
        SettingsStore.Add(new ActionRecord(new DateTime(2026, 12, 18), "Scan Windows Update", "System", false, "UsoClient.exe exited with code 1."));

        var history = SettingsStore.LoadHistory();
        Assert.Equal(1000, history.Count);
        Assert.Equal("Scan Windows Update", history[0].Tool);
        Assert.Equal("Tool 998", history[^1].Tool);
    }

    [Fact]
    public void Startup_entry_is_written_and_deleted_in_the_run_key()
    {
        var host = new Host();
        // The Run key does not exist yet, so nothing is written and the key is not created.
        SettingsStore.SetStartup(true, "UpdateForge Ultimate");
        var run = Path.Combine(host.RegistryFolder, "HKEY_CURRENT_USER", "Software", "Microsoft", "Windows", "CurrentVersion", "Run");
        Assert.False(Directory.Exists(run));

        // Creating the key as an empty folder lets SetStartup write its value file.
        host.Key(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run");
        SettingsStore.SetStartup(true, "UpdateForge Ultimate");
        // The program path is quoted and followed by --startup, which App.OnStartup checks to
        // start in the tray.
        Assert.Equal($"\"{Environment.ProcessPath}\" --startup", File.ReadAllText(Path.Combine(run, "UpdateForge Ultimate")));

        SettingsStore.SetStartup(false, "UpdateForge Ultimate");
        // A second delete, when the value is already gone, must not throw.
        SettingsStore.SetStartup(false, "UpdateForge Ultimate");
        Assert.Empty(Directory.GetFiles(run));
    }
}
