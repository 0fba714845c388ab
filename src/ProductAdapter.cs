/*
 * Gathers a read-only picture of Windows update health and maps each maintenance tool ID to a
 * Windows command-line program or PowerShell script. ScanAsync reads registry markers, queries
 * service states, reads hotfix history and the Uninstall keys, parses winget's upgrade table and
 * counts driver packages, adding every result to one snapshot as Finding rows. RunAsync receives a
 * tool ID from the Tools catalogue, plus an optional selected Finding and settings, and returns
 * one ToolResult. Rows that ScanAsync files under "Available Updates" carry the winget package ID
 * in their path, and the "winget-selected" tool reads it back from there. Report and export tools
 * write timestamped JSON files into the Evidence folder under SettingsStore.DataDirectory.
 */
using System.Diagnostics; using System.IO; using System.Linq; using System.Text.Json; using System.Text.RegularExpressions;
namespace UpdateForgeUltimate;
public sealed class ProductAdapter:IProductAdapter{public string Product=>"UpdateForge Ultimate";public string Brand=>"UPDATEFORGE";public string Tagline=>"Windows, application and driver update evidence with guarded repair, package maintenance and restart coordination";
public string InventoryTitle=>"UPDATE & SOFTWARE INVENTORY";
/// <summary>
/// Each access builds a new array. The first string of every entry is the ID that RunAsync switches
/// on, so adding a tool means adding a matching switch arm; an ID with no arm falls to "Unknown
/// tool."
/// </summary>
public IReadOnlyList<ToolSpec> Tools=>new[]{
new ToolSpec("windows-report","Export Windows Update report","Queries the Windows Update Agent for applicable updates and recent history, then writes JSON evidence.",false,false),
new ToolSpec("windows-scan","Scan Windows Update","Requests a supported Windows Update scan without installing updates.",false,false),
new ToolSpec("windows-download","Download Windows updates","Requests Windows Update download without requesting installation.",true,false),
new ToolSpec("windows-install","Download and install Windows updates","Requests Windows Update download and installation. Windows controls applicability and may require restart.",true,false),
new ToolSpec("winget-export","Export installed app manifest","Uses winget export to create a portable JSON package manifest.",false,false),
new ToolSpec("winget-source-update","Update winget sources","Refreshes configured winget package source metadata.",false,false),
new ToolSpec("winget-selected","Upgrade selected application","Uses winget to upgrade the selected available-update row by exact package ID.",true,false),
new ToolSpec("winget-all","Upgrade all winget applications","Runs winget upgrade --all with agreement flags and records the output.",true,false),
new ToolSpec("winget-import","Install configured winget manifest","Imports the explicitly configured Root/scope JSON manifest with package/source agreements.",true,false),
new ToolSpec("dism-check","Check component store","Runs DISM CheckHealth without repair.",false,true),
new ToolSpec("dism-scan","Scan component store","Runs DISM ScanHealth without repair.",false,true),
new ToolSpec("repair-components","Repair Windows component store","Runs DISM RestoreHealth. This can be lengthy and requires Administrator rights.",true,true),
new ToolSpec("component-cleanup","Clean superseded components","Runs supported DISM StartComponentCleanup. Installed superseded components may be removed.",true,true),
new ToolSpec("sfc-verify","Verify protected system files","Runs SFC /VERIFYONLY without repairing files.",false,true),
new ToolSpec("sfc-repair","Repair protected system files","Runs SFC /SCANNOW and lets Windows repair supported corruption.",true,true),
new ToolSpec("reset-update-cache","Reset Windows Update cache","Stops update services, renames SoftwareDistribution and catroot2 to timestamped rollback folders, then restarts services.",true,true),
new ToolSpec("install-msu","Install configured MSU package","Runs WUSA for the explicitly configured Root/scope .msu file.",true,true),
new ToolSpec("create-restore-point","Create update restore point","Requests a Windows restore point before wider maintenance.",true,true),
new ToolSpec("schedule-restart","Schedule restart in 15 minutes","Schedules a Windows restart with a visible warning.",true,false),
new ToolSpec("restart-60","Schedule restart in 60 seconds","Schedules a Windows restart with a visible 60-second warning.",true,false),
new ToolSpec("cancel-restart","Cancel scheduled restart","Cancels a pending shutdown/restart timer.",false,false),
new ToolSpec("open-optional","Open optional updates","Opens the official Windows Optional Updates page.",false,false),
new ToolSpec("open-history","Open update history","Opens the official Windows Update History page.",false,false),
new ToolSpec("open-settings","Open Windows Update settings","Opens the official Windows Update Settings page.",false,false)};
/// <summary>
/// Steps run in order inside one try block, so an exception in any step skips the steps after it.
/// It also sets Error, while the findings already added stay in the snapshot.
/// </summary>
public async Task<ScanSnapshot> ScanAsync(ForgeSettings s,CancellationToken ct=default){var snapshot=new ScanSnapshot();try{
// A restart counts as pending if either servicing registry key exists; the values inside the keys
// are not read.
using var required=Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired");using var rebootPending=Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending");var pending=required!=null||rebootPending!=null;
snapshot.Findings.Add(new("Windows Update","Pending restart",pending?"Review":"OK",pending?"Yes":"No","Detected from Windows servicing registry markers.","Windows servicing",pending?"Review":"Normal"));
// The regex takes the word after the numeric state code. For example, "STATE : 4 RUNNING" gives
// "RUNNING", which becomes status OK and risk Normal. "STOPPED" gives status Info and risk Info.
// If nothing matches, the state is empty, so the value becomes "Unavailable" with risk Normal.
foreach(var svc in new[]{"wuauserv","bits","cryptsvc"}){var sc=await Command.Run("sc.exe","query "+svc,ct);var state=Regex.Match(sc.Output,@"STATE\s+:\s+\d+\s+(\w+)").Groups[1].Value;snapshot.Findings.Add(new("Services",svc,state=="RUNNING"?"OK":"Info",state==""?"Unavailable":state,"Windows update-related service state.",svc,state=="STOPPED"?"Info":"Normal"));}
// ConvertTo-Json writes a single object rather than an array when only one hotfix comes back, so
// the root is wrapped into a one-element array. Output that cannot be parsed, such as empty
// output, produces one Warning row instead of history rows.
var history=await Command.Ps("Get-HotFix|Sort InstalledOn -Descending|Select -First 25 HotFixID,Description,InstalledOn|ConvertTo-Json -Compress",ct);try{using var doc=JsonDocument.Parse(history);var roots=doc.RootElement.ValueKind==JsonValueKind.Array?doc.RootElement.EnumerateArray().ToArray():new[]{doc.RootElement};foreach(var e in roots){var id=Get(e,"HotFixID");var desc=Get(e,"Description");var at=Get(e,"InstalledOn");snapshot.Findings.Add(new("Windows History",id,"Installed",at,desc,"Installed update","Normal"));}}catch{snapshot.Findings.Add(new("Windows History","Hotfix history","Unavailable","","History requires permissions not available in this session.","Get-HotFix","Warning"));}
foreach(var f in Apps())snapshot.Findings.Add(f);
// Table columns are split on runs of two or more spaces, and header, separator and summary lines
// are skipped. For example, "Foo App  Foo.App  1.0  1.2  winget" gives name "Foo App", path
// "Foo.App", value "1.0 → 1.2" and source "winget". Lines with fewer than four columns are
// ignored, and the source falls back to "winget" when there is no fifth column.
var winget=await Command.Run("winget.exe","upgrade --accept-source-agreements --disable-interactivity",ct);if(winget.Success)foreach(var line in winget.Output.Split('\n')){var p=Regex.Split(line.Trim(),@"\s{2,}");if(p.Length>=4&&!line.StartsWith("Name")&&!line.StartsWith("-")&&!line.Contains("upgrades available",StringComparison.OrdinalIgnoreCase)){snapshot.Findings.Add(new("Available Updates",p[0],"Update available",p[2]+" → "+p[3],p.Length>4?p[4]:"winget",p[1],"Review"));}}else snapshot.Findings.Add(new("Applications","winget","Unavailable","",winget.Message,"winget.exe","Info"));
// Counts how many times "Published Name" appears, case-insensitively, in the enumeration output,
// which gives one hit per listed driver package.
var drivers=await Command.Run("pnputil.exe","/enum-drivers",ct);var count=Regex.Matches(drivers.Output,"Published Name",RegexOptions.IgnoreCase).Count;snapshot.Findings.Add(new("Drivers","Third-party driver packages","Info",count.ToString(),"Inventory from Windows PnPUtil. UpdateForge does not scrape unsafe third-party driver sites.","Driver Store","Info"));
}catch(Exception e){snapshot.Error=e.Message;}return snapshot;}
/// <summary>
/// Tools that need a target or a file check their inputs first and return a failed ToolResult
/// without running anything. Most other arms return Command.Run's result unchanged.
/// "winget-selected" rejects IDs containing a double quote, because the ID is placed inside a
/// quoted argument. "winget-import" and "install-msu" need Root to be an existing file whose
/// extension is exactly ".json" or ".msu"; the comparison is ordinal. The restart arms pass delays
/// of 900 seconds (15 minutes) and 60 seconds.
/// </summary>
public async Task<ToolResult> RunAsync(string id,Finding? target,ForgeSettings s,CancellationToken ct=default)=>id switch{
"windows-report"=>await WindowsReport(ct),
"windows-scan"=>await Command.Run("UsoClient.exe","StartScan",ct),
"windows-download"=>await Command.Run("UsoClient.exe","StartDownload",ct),
"windows-install"=>await Chain(ct,("UsoClient.exe","StartDownload"),("UsoClient.exe","StartInstall")),
"winget-export"=>await WingetExport(ct),
"winget-source-update"=>await Command.Run("winget.exe","source update --disable-interactivity",ct),
"winget-selected"=>target is null||target.Category!="Available Updates"?new(false,"Select an Available Updates row first.",""):target.Path?.Contains('"')==true?new(false,"The selected package ID is not valid.",""):await Command.Run("winget.exe",$"upgrade --id \"{target.Path}\" --exact --accept-source-agreements --accept-package-agreements --disable-interactivity",ct),
"winget-all"=>await Command.Run("winget.exe","upgrade --all --accept-source-agreements --accept-package-agreements --disable-interactivity",ct),
"winget-import"=>string.IsNullOrWhiteSpace(s.Root)||!File.Exists(s.Root)||Path.GetExtension(s.Root)!=".json"?new(false,"Configure an existing winget export JSON file in Root/scope first.",""):await Command.Run("winget.exe",$"import -i \"{s.Root}\" --accept-source-agreements --accept-package-agreements --disable-interactivity",ct),
"dism-check"=>await Command.Run("dism.exe","/Online /Cleanup-Image /CheckHealth",ct),
"dism-scan"=>await Command.Run("dism.exe","/Online /Cleanup-Image /ScanHealth",ct),
"repair-components"=>await Command.Run("dism.exe","/Online /Cleanup-Image /RestoreHealth",ct),
"component-cleanup"=>await Command.Run("dism.exe","/Online /Cleanup-Image /StartComponentCleanup",ct),
"sfc-verify"=>await Command.Run("sfc.exe","/verifyonly",ct),
"sfc-repair"=>await Command.Run("sfc.exe","/scannow",ct),
"reset-update-cache"=>await ResetCache(ct),
"install-msu"=>string.IsNullOrWhiteSpace(s.Root)||!File.Exists(s.Root)||Path.GetExtension(s.Root)!=".msu"?new(false,"Configure an existing .msu package in Root/scope first.",""):await Command.Run("wusa.exe",$"\"{s.Root}\" /quiet /norestart",ct),
"create-restore-point"=>await Command.Run("powershell.exe","-NoProfile -ExecutionPolicy Bypass -Command \"Checkpoint-Computer -Description 'UpdateForge Ultimate' -RestorePointType APPLICATION_INSTALL -ErrorAction Stop\"",ct),
"schedule-restart"=>await Command.Run("shutdown.exe","/r /t 900 /c \"UpdateForge scheduled restart\"",ct),
"restart-60"=>await Command.Run("shutdown.exe","/r /t 60 /c \"UpdateForge scheduled restart\"",ct),
"cancel-restart"=>await Command.Run("shutdown.exe","/a",ct),
"open-optional"=>Open("ms-settings:windowsupdate-optionalupdates","Optional Updates opened."),
"open-history"=>Open("ms-settings:windowsupdate-history","Update History opened."),
"open-settings"=>Open("ms-settings:windowsupdate","Windows Update settings opened."),
_=>new(false,"Unknown tool.","")};
/// <summary>
/// Opens an ms-settings URI through the shell. Any exception becomes a failed result that carries
/// the exception message.
/// </summary>
static ToolResult Open(string target,string message){try{Process.Start(new ProcessStartInfo(target){UseShellExecute=true});return new(true,message,"");}catch(Exception e){return new(false,e.Message,"");}}
/// <summary>
/// Runs the commands one after another and keeps their combined output. The first failure stops the
/// chain and returns that command's message, so StartInstall only runs after StartDownload
/// succeeds.
/// </summary>
static async Task<ToolResult> Chain(CancellationToken ct,params(string f,string a)[] cmds){var output="";foreach(var c in cmds){var r=await Command.Run(c.f,c.a,ct);output+=r.Output;if(!r.Success)return new(false,r.Message,output);}return new(true,"Windows Update download/install requests submitted.",output);}
/// <summary>
/// Asks the Windows Update Agent COM objects for installed=0, hidden=0 updates and for at most 200
/// history entries. Blank output fails without writing anything. Otherwise the JSON goes to a file
/// whose name is stamped to the second, and that file path is returned as the third value.
/// </summary>
static async Task<ToolResult> WindowsReport(CancellationToken ct){var json=await Command.Ps(@"$s=New-Object -ComObject Microsoft.Update.Session;$q=$s.CreateUpdateSearcher();$pending=$q.Search(""IsInstalled=0 and IsHidden=0"").Updates|ForEach-Object{[pscustomobject]@{Title=$_.Title;KB=$_.KBArticleIDs;Downloaded=$_.IsDownloaded;Reboot=$_.RebootRequired;Type=$_.Type}};$count=$q.GetTotalHistoryCount();$history=$q.QueryHistory(0,[Math]::Min($count,200))|Select Date,Title,ResultCode,HResult;[pscustomobject]@{At=Get-Date;Pending=$pending;History=$history}|ConvertTo-Json -Depth 7",ct);if(string.IsNullOrWhiteSpace(json))return new(false,"Windows Update Agent returned no report data.","");var folder=Path.Combine(SettingsStore.DataDirectory,"Evidence");Directory.CreateDirectory(folder);string file=Path.Combine(folder,$"windows-update-{DateTime.Now:yyyyMMdd-HHmmss}.json");await File.WriteAllTextAsync(file,json,ct);return new(true,"Windows Update report exported.",file);}
/// <summary>
/// The file name is chosen before winget runs so it can be passed to -o. On failure, winget's own
/// result is returned unchanged.
/// </summary>
static async Task<ToolResult> WingetExport(CancellationToken ct){var folder=Path.Combine(SettingsStore.DataDirectory,"Evidence");Directory.CreateDirectory(folder);string file=Path.Combine(folder,$"winget-installed-{DateTime.Now:yyyyMMdd-HHmmss}.json");var r=await Command.Run("winget.exe",$"export -o \"{file}\" --include-versions --accept-source-agreements --disable-interactivity",ct);return r.Success?new(true,"Installed application manifest exported.",file):r;}
/// <summary>
/// One stamp is shared by both renamed folders. With $ErrorActionPreference set to Stop, a failed
/// Stop-Service ends the script before any rename. The renames use SilentlyContinue, so a missing
/// folder does not stop the services from starting again, in the reverse of their stop order. A
/// folder still in place after its rename fails the result once the services have started again. The
/// script never deletes anything.
/// </summary>
static async Task<ToolResult> ResetCache(CancellationToken ct){string stamp=DateTime.Now.ToString("yyyyMMdd-HHmmss");string script=$"$ErrorActionPreference='Stop';Stop-Service wuauserv,bits,cryptsvc -Force;Rename-Item -LiteralPath $env:windir\\SoftwareDistribution -NewName 'SoftwareDistribution.UpdateForge-{stamp}' -ErrorAction SilentlyContinue;Rename-Item -LiteralPath $env:windir\\System32\\catroot2 -NewName 'catroot2.UpdateForge-{stamp}' -ErrorAction SilentlyContinue;$left=Test-Path -LiteralPath $env:windir\\SoftwareDistribution,$env:windir\\System32\\catroot2;Start-Service cryptsvc,bits,wuauserv;if($left -contains $true){{exit 1}}";var r=await Command.Run("powershell.exe","-NoProfile -ExecutionPolicy Bypass -Command \""+script+"\"",ct);return r.Success?new(true,"Windows Update caches were reset; prior folders were preserved with UpdateForge timestamps.",r.Output):new(false,"Update cache reset failed. Preserved timestamped folders were not deleted.",r.Output);}
/// <summary>
/// Get returns an empty string for a missing property. Apps lazily walks four combinations of hive
/// and view, machine 64-bit first. It skips entries with no DisplayName and removes duplicates by
/// display name case-insensitively, so the first hive and view where a name appears wins. The
/// uninstall subkey name becomes the row's path.
/// </summary>
static string Get(JsonElement e,string n)=>e.TryGetProperty(n,out var p)?p.ToString():"";static IEnumerable<Finding> Apps(){var seen=new HashSet<string>(StringComparer.OrdinalIgnoreCase);foreach(var hive in new[]{Microsoft.Win32.RegistryHive.LocalMachine,Microsoft.Win32.RegistryHive.CurrentUser})foreach(var view in new[]{Microsoft.Win32.RegistryView.Registry64,Microsoft.Win32.RegistryView.Registry32}){using var b=Microsoft.Win32.RegistryKey.OpenBaseKey(hive,view);using var k=b.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");if(k==null)continue;foreach(var n in k.GetSubKeyNames()){using var sk=k.OpenSubKey(n);var name=sk?.GetValue("DisplayName")?.ToString()??"";if(name==""||!seen.Add(name))continue;yield return new("Installed Software",name,"Installed",sk?.GetValue("DisplayVersion")?.ToString()??"",sk?.GetValue("Publisher")?.ToString()??"",n,"Info");}}}}
