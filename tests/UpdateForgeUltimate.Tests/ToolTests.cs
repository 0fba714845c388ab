/*
 * Runs ProductAdapter.RunAsync one tool at a time against a fresh Host. Each test checks the
 * returned ToolResult and the exact command lines that the programs on PATH log. Invalid input is
 * checked to be refused before any program starts, by asserting an empty call log. One adapter
 * serves every test. Run passes settings holding only Root, and Row builds a finding whose
 * category and path vary.
 */
namespace UpdateForgeUltimate.Tests;

public class ToolTests
{
    static readonly ProductAdapter Adapter = new();
    static Task<ToolResult> Run(string id, Finding? target = null, string root = "") => Adapter.RunAsync(id, target, new ForgeSettings { Root = root });
    /// <summary>
    /// The path argument fills the sixth field, which winget-selected passes as the package id.
    /// </summary>
    static Finding Row(string category, string path) => new(category, "Foo App", "Update available", "1.0 → 1.2", "winget", path, "Review");

    [Fact]
    public async Task Winget_selected_upgrades_only_a_proper_available_update_row()
    {
        var host = new Host();

        // A missing target and a row from another category get the same refusal.
        Assert.Equal(new ToolResult(false, "Select an Available Updates row first.", ""), await Run("winget-selected"));
        Assert.Equal(new ToolResult(false, "Select an Available Updates row first.", ""), await Run("winget-selected", Row("Installed Software", "Foo.App")));
        // An id carrying quotes and spaces, which could add arguments such as --all, is refused
        // before winget runs.
        Assert.Equal(new ToolResult(false, "The selected package ID is not valid.", ""), await Run("winget-selected", Row("Available Updates", "Foo\" --all \"")));
        Assert.Empty(host.Calls);

        // A plain dotted id is passed after --id with --exact, and no other call is made.
        Assert.True((await Run("winget-selected", Row("Available Updates", "Foo.App"))).Success);
        Assert.Equal(["winget.exe upgrade --id Foo.App --exact --accept-source-agreements --accept-package-agreements --disable-interactivity"], host.Calls);
    }

    [Theory]
    [InlineData("winget-import", ".json", "winget.exe import -i ")]
    [InlineData("install-msu", ".msu", "wusa.exe ")]
    public async Task Package_tools_run_only_an_existing_root_file_of_their_kind(string tool, string extension, string call)
    {
        // Both package tools follow the same rules, each with its own extension and program.
        var host = new Host();
        var file = Path.Combine(host.Folder, "package" + extension);
        var wrong = Path.Combine(host.Folder, "package.txt");
        File.WriteAllText(wrong, "");

        // An empty root, a blank root, a right-kind file that does not exist yet and an existing
        // wrong-kind file are all refused. The second argument names the root in any assertion
        // failure.
        foreach (var root in new[] { "", " ", file, wrong })
            Assert.False((await Run(tool, root: root)).Success, root);
        Assert.Empty(host.Calls);

        // Once the file exists with the right extension, the tool starts its program with the path
        // after the fixed arguments.
        File.WriteAllText(file, "");
        Assert.True((await Run(tool, root: file)).Success);
        Assert.StartsWith(call + file, Assert.Single(host.Calls));
    }

    [Fact]
    public async Task Windows_install_requests_install_only_after_the_download_succeeds()
    {
        var host = new Host();
        // One answer serves both UsoClient calls, so the output is the two replies joined.
        host.Answer("UsoClient.exe", "requested\n");
        Assert.Equal(new ToolResult(true, "Windows Update download/install requests submitted.", "requested\nrequested\n"), await Run("windows-install"));
        Assert.Equal(["UsoClient.exe StartDownload", "UsoClient.exe StartInstall"], host.Calls);

        host = new Host();
        // A nonzero exit from the download step returns Command.Run's failure unchanged, and the
        // install is never requested.
        host.Answer("UsoClient.exe", "refused\n", 5);
        Assert.Equal(new ToolResult(false, "UsoClient.exe exited with code 5.", "refused\n"), await Run("windows-install"));
        Assert.Equal(["UsoClient.exe StartDownload"], host.Calls);
    }

    [Fact]
    public async Task Windows_report_writes_its_evidence_file_and_fails_on_blank_output()
    {
        var host = new Host();
        // PowerShell's output is saved verbatim to a new file under Evidence, and Output holds
        // that file's path, not the text.
        host.Answer("powershell.exe", """{"Pending":[],"History":[]}""");
        var result = await Run("windows-report");
        Assert.True(result.Success);
        Assert.Equal(Path.Combine(SettingsStore.DataDirectory, "Evidence"), Path.GetDirectoryName(result.Output));
        Assert.Equal("""{"Pending":[],"History":[]}""", File.ReadAllText(result.Output));

        // Whitespace-only output counts as no data, and no path is returned.
        host.Answer("powershell.exe", "  \n");
        Assert.Equal(new ToolResult(false, "Windows Update Agent returned no report data.", ""), await Run("windows-report"));
    }

    [Fact]
    public async Task Winget_export_answers_with_the_file_it_asked_for()
    {
        var host = new Host();
        // The winget-installed- file name is chosen before winget runs, and winget must be told to
        // write to that same path.
        var result = await Run("winget-export");
        Assert.Equal("Installed application manifest exported.", result.Message);
        Assert.StartsWith(Path.Combine(SettingsStore.DataDirectory, "Evidence", "winget-installed-"), result.Output);
        Assert.StartsWith($"winget.exe export -o {result.Output} --include-versions", Assert.Single(host.Calls));
    }

    [Fact]
    public async Task Reset_update_cache_reports_both_outcomes()
    {
        var host = new Host();
        Assert.Equal("Windows Update caches were reset; prior folders were preserved with UpdateForge timestamps.", (await Run("reset-update-cache")).Message);
        // The one PowerShell script stops the three update services before the cache folders are
        // handled.
        Assert.Contains("Stop-Service wuauserv,bits,cryptsvc -Force", Assert.Single(host.Calls));

        // Exit code 1 selects the failure message, and the program's output is passed through as
        // Output.
        host.Answer("powershell.exe", "Stop-Service : access denied", 1);
        Assert.Equal(new ToolResult(false, "Update cache reset failed. Preserved timestamped folders were not deleted.", "Stop-Service : access denied"), await Run("reset-update-cache"));
    }

    [Fact]
    public async Task A_command_tool_succeeds_only_on_exit_code_zero()
    {
        var host = new Host();
        // Success depends only on the exit code; exit 0 gives Command.Run's completed message.
        host.Answer("dism.exe", "No component store corruption detected.\n");
        Assert.Equal(new ToolResult(true, "dism.exe completed.", "No component store corruption detected.\n"), await Run("dism-check"));
        Assert.Equal(["dism.exe /Online /Cleanup-Image /CheckHealth"], host.Calls);

        // Exit 87 from the same program fails, and its output is still returned.
        host.Answer("dism.exe", "Error: 87\n", 87);
        Assert.Equal(new ToolResult(false, "dism.exe exited with code 87.", "Error: 87\n"), await Run("dism-check"));
    }

    [Fact]
    public async Task An_unknown_tool_runs_nothing()
    {
        var host = new Host();
        // An id the adapter does not know is refused without starting any program.
        Assert.Equal(new ToolResult(false, "Unknown tool.", ""), await Run("format-disk"));
        Assert.Empty(host.Calls);
    }
}
