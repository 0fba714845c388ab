/*
 * Runs ProductAdapter.ScanAsync and Command against a fresh Host in each test. Registry keys
 * become folders under Host.RegistryFolder, and each Windows program on PATH replies with the text
 * and exit code that Host.Answer wrote, logging its command line. The first test checks the
 * complete, ordered list of findings from one scan and how PowerShell is invoked. The second
 * checks service rows for a stopped and a missing service. The third empties PATH so no program
 * starts, and checks that the scan still gives each step a fallback row.
 */
using System.Text;

namespace UpdateForgeUltimate.Tests;

public class ScanTests
{
    /// <summary>
    /// The same relative path is used under both hives, so the test can check how installed
    /// software from the two hives is merged.
    /// </summary>
    const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

    [Fact]
    public async Task Scan_files_a_row_for_each_source()
    {
        var host = new Host();
        // A key with no values is enough: its presence makes the expected restart row read Yes
        // with Review risk.
        host.Key(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired");
        host.Key(@"HKEY_LOCAL_MACHINE\" + Uninstall + @"\FooApp", ("DisplayName", "Foo App"), ("DisplayVersion", "1.0"), ("Publisher", "Foo Corp"));
        // This entry has the same DisplayName as the machine-wide entry but another version, and
        // the expected list holds one row, the HKEY_LOCAL_MACHINE one at 1.0.
        host.Key(@"HKEY_CURRENT_USER\" + Uninstall + @"\FooAppUser", ("DisplayName", "Foo App"), ("DisplayVersion", "0.9"));
        // An entry without a DisplayName gets no row in the expected list.
        host.Key(@"HKEY_CURRENT_USER\" + Uninstall + @"\NoName", ("DisplayVersion", "2.0"));
        // One answer file serves every sc.exe call, so wuauserv, bits and cryptsvc all come back
        // RUNNING, mapped to OK and Normal.
        host.Answer("sc.exe", "SERVICE_NAME: wuauserv\n        STATE              : 4  RUNNING\n");
        // HotFixID becomes the row's name, InstalledOn its value and Description the text after
        // it.
        host.Answer("powershell.exe", """{"HotFixID":"KB5031234","Description":"Security Update","InstalledOn":"2026-11-12"}""");
        // The header, dashed line and count line give no rows. Each package line gives a row whose
        // value joins both versions with an arrow (1.0 and 1.2 give 1.0 → 1.2), with the source as
        // detail and the Id as path.
        host.Answer("winget.exe", "Name      Id          Version  Available  Source\n-----------------------------------------------\nFoo App   Foo.App     1.0      1.2        winget\nBar Tool  Bar.Tool    3.1      3.4        msstore\n2 upgrades available.\n");
        // Two Published Name lines give a count of 2; the Original Name and blank lines do not
        // count.
        host.Answer("pnputil.exe", "Published Name:     oem1.inf\nOriginal Name: a.inf\n\nPublished Name:     oem2.inf\n");

        var snap = await new ProductAdapter().ScanAsync(new ForgeSettings());

        // A clean scan reports Error as the empty string, not null.
        Assert.Equal("", snap.Error);
        // Assert.Equal compares the sequences element by element, so the order restart, services,
        // history, software, updates, drivers is checked too.
        Assert.Equal(new[]
        {
            new Finding("Windows Update", "Pending restart", "Review", "Yes", "Detected from Windows servicing registry markers.", "Windows servicing", "Review"),
            new Finding("Services", "wuauserv", "OK", "RUNNING", "Windows update-related service state.", "wuauserv", "Normal"),
            new Finding("Services", "bits", "OK", "RUNNING", "Windows update-related service state.", "bits", "Normal"),
            new Finding("Services", "cryptsvc", "OK", "RUNNING", "Windows update-related service state.", "cryptsvc", "Normal"),
            new Finding("Windows History", "KB5031234", "Installed", "2026-11-12", "Security Update", "Installed update", "Normal"),
            new Finding("Installed Software", "Foo App", "Installed", "1.0", "Foo Corp", "FooApp", "Info"),
            new Finding("Available Updates", "Foo App", "Update available", "1.0 → 1.2", "winget", "Foo.App", "Review"),
            new Finding("Available Updates", "Bar Tool", "Update available", "3.1 → 3.4", "msstore", "Bar.Tool", "Review"),
            new Finding("Drivers", "Third-party driver packages", "Info", "2", "Inventory from Windows PnPUtil. UpdateForge does not scrape unsafe third-party driver sites.", "Driver Store", "Info"),
        }, snap.Findings);
        // PowerShell receives the hotfix script as Base64 of its UTF-16LE text.
        var ps = host.Calls.Single(c => c.StartsWith("powershell.exe ")).Split(' ');
        // Each logged line is the program name and its arguments, split on spaces. The range 1..5
        // covers indices 1 to 4, the fixed switches, and ps[5] is the encoded script.
        Assert.Equal(["-NoProfile", "-ExecutionPolicy", "Bypass", "-EncodedCommand"], ps[1..5]);
        // Decoding with Encoding.Unicode reverses the encoding that Command.Ps applies.
        Assert.StartsWith("Get-HotFix|", Encoding.Unicode.GetString(Convert.FromBase64String(ps[5])));
    }

    /// <summary>
    /// Each case feeds one sc.exe reply to all three services. STOPPED keeps its word with Info
    /// status and risk. A reply without a STATE line gives Unavailable with Normal risk.
    /// </summary>
    [Theory]
    [InlineData("STATE              : 1  STOPPED", "Info", "STOPPED", "Info")]
    [InlineData("[SC] OpenService FAILED 1060", "Info", "Unavailable", "Normal")]
    public async Task Scan_maps_other_service_states(string answer, string status, string value, string risk)
    {
        // No registry keys are created, so the restart marker is absent.
        new Host().Answer("sc.exe", answer);

        var snap = await new ProductAdapter().ScanAsync(new ForgeSettings());

        Assert.Equal(new Finding("Services", "bits", status, value, "Windows update-related service state.", "bits", risk), snap.Findings.Single(f => f.Name == "bits"));
        // Without the RebootRequired key, the first row reads No with OK status and Normal risk.
        Assert.Equal(new Finding("Windows Update", "Pending restart", "OK", "No", "Detected from Windows servicing registry markers.", "Windows servicing", "Normal"), snap.Findings[0]);
    }

    [Fact]
    public async Task Scan_without_the_windows_programs_still_runs_every_step()
    {
        var host = new Host();
        var path = Environment.GetEnvironmentVariable("PATH");
        // PATH now names only the empty host folder, so the Windows programs cannot be found or
        // started.
        Environment.SetEnvironmentVariable("PATH", host.Folder);
        try
        {
            // Calling Command.Run directly captures the start-failure message, which the
            // Applications row must carry unchanged.
            var missing = await Command.Run("winget.exe", "upgrade --accept-source-agreements --disable-interactivity", default);
            var snap = await new ProductAdapter().ScanAsync(new ForgeSettings());

            Assert.False(missing.Success);
            Assert.Contains("winget.exe", missing.Message);
            // Failed starts do not abort the scan; each step falls back to its own row.
            Assert.Equal("", snap.Error);
            Assert.Equal("Unavailable", snap.Findings.Single(f => f.Name == "wuauserv").Value);
            // Ps returns "" when PowerShell cannot start, and the scan turns that into a Warning
            // row.
            Assert.Equal(new Finding("Windows History", "Hotfix history", "Unavailable", "", "History requires permissions not available in this session.", "Get-HotFix", "Warning"), snap.Findings.Single(f => f.Category == "Windows History"));
            // Without winget, one Applications row replaces the Available Updates rows.
            Assert.Equal(new Finding("Applications", "winget", "Unavailable", "", missing.Message, "winget.exe", "Info"), snap.Findings.Single(f => f.Category == "Applications"));
            // The drivers row comes last and counts 0 when pnputil.exe cannot start.
            Assert.Equal("0", snap.Findings[^1].Value);
        }
        finally { Environment.SetEnvironmentVariable("PATH", path); }
    }
}
