/*
 * Builds a dashboard profile for each product edition and drives a small overlay that summarises
 * one scan. `ForgeExperience.For` maps an exact brand string to a fixed record: a headline, a
 * mission sentence, gauge specs, workflow lines and mascot names. Any unknown brand gets a generic
 * eight-gauge profile. `ForgeOsdWindow` is a borderless, transparent, always-on-top strip centred
 * near the top of the work area. Its text stays empty until `Update` is given a `ScanSnapshot` and
 * a brand, and each later call overwrites both lines.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace UpdateForgeUltimate;

/// <summary>
/// Each call to `For` builds new arrays, and record equality compares the list properties by
/// reference. So two profiles for the same brand are not equal even though their contents match.
/// </summary>
public sealed record ForgeExperience(string Hero, string Mission, IReadOnlyList<GaugeSpec> Gauges, IReadOnlyList<string> Workflows, IReadOnlyList<string> Pets)
{
    public static ForgeExperience For(string brand) => brand switch
    {
        "BROWSERFORGE" => new("BROWSER CONTROL DECK", "Profiles, extensions, policies, storage and reversible browser maintenance from local evidence.", new[] { G("BROWSERS", "browser", "Installed engines"), G("PROFILES", "profile", "Local profiles"), G("EXTENSIONS", "extension", "Discovered add-ons"), G("CACHE", "cache", "Cache surfaces"), G("POLICIES", "policy", "Managed settings"), G("SITE RULES", "exception", "Site exceptions"), G("BACKUPS", "backup", "Recovery points"), G("QUARANTINE", "quarantine", "Reversible holds"), G("REVIEW", "@review", "Needs review"), G("HEALTHY", "@healthy", "Normal evidence"), G("TOOLS", "@tools", "Available actions"), G("READINESS", "@readiness", "Evidence posture") }, new[] { "PROFILE SHIELD • back up settings without cookies or passwords", "EXTENSION WATCH • permissions, policies and reversible quarantine", "CACHE RECOVERY • browser-closed cleanup with exact restore" }, new[] { "Robot", "Scout Owl", "Cyberfox", "Teddy" }),
        "DATABASEFORGE" => new("DATA OPERATIONS BRIDGE", "SQLite integrity and recovery plus honest discovery of installed database runtimes and ODBC connectivity.", new[] { G("DATABASES", "sqlite", "Verified SQLite files"), G("TABLES", "table", "Schema evidence"), G("INDEXES", "index", "Index evidence"), G("FREE PAGES", "free", "Reclaimable pages"), G("INTEGRITY", "quick_check", "Integrity results"), G("BACKUPS", "backup", "Recovery points"), G("RUNTIMES", "runtime", "Client runtimes"), G("ODBC DRIVERS", "odbc driver", "Registered providers"), G("REMOTE SESSION", "remote session", "Session connectivity"), G("REVIEW", "@review", "Needs review"), G("TOOLS", "@tools", "Available actions"), G("READINESS", "@readiness", "Evidence posture") }, new[] { "INTEGRITY LAB • quick/full checks and schema evidence", "RECOVERY VAULT • online backup before every write or maintenance action", "QUERY AIRLOCK • allow-listed reads and explicitly confirmed transactional writes" }, new[] { "Robot", "Byte Badger", "Atlas", "Teddy" }),
        "DRIVERFORGE" => new("DEVICE & DRIVER FLIGHT DECK", "Signed-driver evidence, live device health, Driver Store control and guarded device recovery.", new[] { G("DRIVERS", "driver", "Signed driver records"), G("DEVICES", "device", "PnP devices"), G("SIGNED", "signed", "Signature evidence"), G("UNSIGNED", "unsigned", "Unsigned records"), G("PROBLEMS", "problem", "Faulted devices"), G("STORE PACKAGES", "store", "Driver Store"), G("DISPLAY", "display", "Display devices"), G("NETWORK", "network", "Network devices"), G("STORAGE", "storage", "Storage devices"), G("EXPORTS", "export", "Export capability"), G("REVIEW", "@review", "Needs review"), G("READINESS", "@readiness", "Evidence posture") }, new[] { "DEVICE TRIAGE • problem codes, state and rescan", "DRIVER VAULT • export selected or all packages before change", "GUARDED CONTROL • enable, disable, restart, install or OEM removal" }, new[] { "Robot", "Gearhound", "Atlas", "Cyberfox" }),
        "GAMEFORGE" => new("GAME LAUNCH & TUNING BAY", "Game discovery, preflight checks, reversible Windows gaming policies and live session control.", new[] { G("GAMES", "games", "Discovered titles"), G("RUNNING", "running game", "Active sessions"), G("GAME MODE", "game mode", "Windows policy"), G("CAPTURES", "capture", "Recording policy"), G("POWER PLAN", "power", "Active scheme"), G("GPU", "gpu", "Adapter evidence"), G("ENDPOINTS", "network", "Tested endpoints"), G("LATENCY", "ms", "Measured ping"), G("PACKET LOSS", "loss", "Measured loss"), G("LAUNCHERS", "steam|epic", "Game launchers"), G("REVIEW", "@review", "Needs review"), G("READY", "@readiness", "Preflight posture") }, new[] { "PREFLIGHT • title, hardware, policy and endpoint readiness", "REVERSIBLE BOOST • Game Mode, capture and power-plan backups", "SESSION CONTROL • launch, priority, DNS and measured network checks" }, new[] { "Robot", "Pixel Dragon", "Nova", "Cyberfox" }),
        "GITFORGE" => new("REPOSITORY MISSION CONTROL", "Multi-repository state, integrity, synchronization and rescue operations powered by real Git.", new[] { G("REPOSITORIES", "repository", "Discovered repositories"), G("CLEAN", "clean", "Clean worktrees"), G("DIRTY", "dirty", "Changed worktrees"), G("BRANCHES", "branch", "Current branches"), G("AHEAD", "ahead", "Unpushed commits"), G("BEHIND", "behind", "Remote updates"), G("REMOTES", "remote", "Configured remotes"), G("STASHES", "stash", "Saved work"), G("WORKTREES", "worktree", "Linked worktrees"), G("INTEGRITY", "integrity", "Object checks"), G("ACTIONS", "@actions", "Recorded operations"), G("READY", "@readiness", "Repository posture") }, new[] { "FLEET VIEW • branch, dirty, ahead/behind and remote state", "SAFE SYNC • fetch, fast-forward pull and explicit push", "RESCUE BAY • fsck, bundle, stash and recovery evidence" }, new[] { "Robot", "Branch Fox", "Cyberfox", "Atlas" }),
        "PRIVACYFORGE" => new("PRIVACY POLICY MATRIX", "Transparent Windows privacy controls with per-setting evidence, backups and full restoration.", new[] { G("CONTROLS", "privacy", "Audited controls"), G("HARDENED", "hardened", "Reduced exposure"), G("DEFAULT", "default", "Windows defaults"), G("PERMISSIONS", "permission", "App permissions"), G("LOCATION", "location", "Location policy"), G("CAMERA", "camera", "Camera policy"), G("MICROPHONE", "microphone", "Microphone policy"), G("TELEMETRY", "diagnostic", "Diagnostic data"), G("ACTIVITY", "activity", "Activity history"), G("BACKUPS", "backup", "Restorable values"), G("REVIEW", "@review", "Needs review"), G("POSTURE", "@readiness", "Evidence posture") }, new[] { "POLICY MAP • explain every setting before change", "PERMISSION LOCKER • location, camera and microphone control", "ONE-CLICK RESTORE • return every changed value to its recorded state" }, new[] { "Robot", "Shade Cat", "Skye", "Teddy" }),
        "REGISTRYFORGE" => new("REGISTRY OPERATIONS VAULT", "Cross-hive inventory, exact snapshots, comparisons, backup-first changes and measured restoration.", new[] { G("VALUES", "registry", "Discovered values"), G("STARTUP", "run entr", "Startup entries"), G("SERVICES", "service", "Service image paths"), G("UNINSTALL", "uninstall", "Installed registrations"), G("APP PATHS", "app path", "Executable mappings"), G("SHELL EXTENSIONS", "shell", "Approved extensions"), G("SNAPSHOTS", "snapshot", "Saved baselines"), G("BACKUPS", "backup", "REG recovery files"), G("CHANGED", "@actions", "Recorded changes"), G("REVIEW", "@review", "Needs review"), G("PROTECTED", "protected", "Guarded evidence"), G("READINESS", "@readiness", "Vault posture") }, new[] { "HIVE RADAR • HKCU/HKLM and 32/64-bit views", "DIFF ENGINE • exact snapshot comparison before action", "RECOVERY FIRST • REG backup, selected-value change and restoration" }, new[] { "Robot", "Keykeeper", "Atlas", "Teddy" }),
        "SECURITYFORGE" => new("DEFENSIVE SECURITY OPERATIONS", "Evidence-first Windows protection, persistence, listener, signature and firewall control.", new[] { G("DEFENDER", "defender", "Protection state"), G("FIREWALL", "firewall", "Firewall profiles"), G("THREATS", "threat", "Threat evidence"), G("LISTENERS", "listener", "Listening endpoints"), G("PERSISTENCE", "startup|task", "Persistence entries"), G("SIGNATURES", "signature", "Publisher evidence"), G("UPDATES", "update", "Security updates"), G("ACCOUNTS", "account", "Account posture"), G("HASHES", "hash", "File evidence"), G("REVIEW", "@review", "Needs review"), G("CRITICAL", "@critical", "Critical evidence"), G("POSTURE", "@readiness", "Defensive posture") }, new[] { "PROTECTION GRID • Defender, firewall and update evidence", "PERSISTENCE HUNT • startup, tasks, services and suspicious paths", "EVIDENCE LOCKER • signatures, SHA-256 and exportable findings" }, new[] { "Robot", "Sentinel Wolf", "Atlas", "Cyberfox" }),
        "SERVERFORGE" => new("MULTI-SERVER OPERATIONS WALL", "Endpoint reachability, services, ports, logs and resource evidence with audited control.", new[] { G("HOSTS", "server", "Configured hosts"), G("ONLINE", "online", "Reachable hosts"), G("OFFLINE", "offline", "Unreachable hosts"), G("SERVICES", "service", "Service evidence"), G("PORTS", "port", "Endpoint checks"), G("CERTIFICATES", "certificate", "TLS evidence"), G("DISK", "disk", "Storage evidence"), G("MEMORY", "memory", "Memory evidence"), G("CPU", "cpu", "Processor evidence"), G("LOGS", "log", "Collected logs"), G("ALERTS", "@review", "Active alerts"), G("READINESS", "@readiness", "Fleet posture") }, new[] { "FLEET RADAR • local and configured endpoint reachability", "SERVICE BRIDGE • guarded lifecycle control and ownership", "INCIDENT PACK • logs, endpoint evidence and exportable state" }, new[] { "Robot", "Rack Raccoon", "Atlas", "Teddy" }),
        "SERVICEFORGE" => new("WINDOWS SERVICE CONTROL ROOM", "Service lifecycle, dependencies, accounts, recovery policy and recent failure evidence.", new[] { G("SERVICES", "service", "Installed services"), G("RUNNING", "running", "Active services"), G("STOPPED", "stopped", "Inactive services"), G("AUTOMATIC", "automatic", "Auto start"), G("MANUAL", "manual", "Demand start"), G("DISABLED", "disabled", "Disabled services"), G("FAILURES", "failure", "SCM failures"), G("DEPENDENCIES", "depend", "Dependency evidence"), G("PROTECTED", "protected", "Critical guard list"), G("MEMORY", "memory", "Process memory"), G("REVIEW", "@review", "Needs review"), G("HEALTH", "@readiness", "Service posture") }, new[] { "LIFECYCLE BOARD • state, account, PID and exit evidence", "DEPENDENCY MAP • configuration, dependents and security descriptor", "RECOVERY CONTROL • guarded start mode and failure-action policy" }, new[] { "Robot", "Relay Bee", "Atlas", "Teddy" }),
        "UPDATEFORGE" => new("PATCH & UPDATE CONTROL DECK", "Windows Update, WinGet application maintenance, restart coordination and repair evidence.", new[] { G("WINDOWS UPDATE", "windows update", "Update state"), G("PENDING", "pending", "Pending updates"), G("FAILED", "failed", "Failed updates"), G("REBOOT", "reboot", "Restart state"), G("WINGET", "winget", "Package manager"), G("OUTDATED", "upgrade", "Available upgrades"), G("DRIVERS", "driver", "Driver updates"), G("HISTORY", "history", "Installed history"), G("SCHEDULED", "schedule", "Restart schedule"), G("COMPONENTS", "component", "Update services"), G("REVIEW", "@review", "Needs review"), G("READINESS", "@readiness", "Patch posture") }, new[] { "PATCH RADAR • Windows and WinGet update evidence", "MAINTENANCE WINDOW • install and restart coordination", "REPAIR BAY • supported component repair and update history" }, new[] { "Robot", "Patch Panda", "Nova", "Teddy" }),
        _ => new("ULTIMATE COMMAND CENTER", "Measured system evidence and guarded operations.", new[] { G("TOTAL", "@all", "Measured findings"), G("HEALTHY", "@healthy", "Normal evidence"), G("REVIEW", "@review", "Needs review"), G("CRITICAL", "@critical", "Critical evidence"), G("CATEGORIES", "@categories", "Evidence groups"), G("TOOLS", "@tools", "Available actions"), G("ACTIONS", "@actions", "Recorded operations"), G("READINESS", "@readiness", "Evidence posture") }, new[] { "DISCOVER • measured inventory", "CONTROL • guarded actions", "RECOVER • evidence and rollback" }, new[] { "Robot", "Nova", "Atlas", "Teddy" })
    };

    private static ForgeExperience X(string hero, string mission, GaugeSpec[] gauges, string[] workflows, string[] pets) => new(hero, mission, gauges, workflows, pets);
    /// <summary>
    /// Keeps each table row short, with arguments in label, token, detail order. For example,
    /// G("CACHE", "cache", "Cache surfaces") yields a gauge labelled "CACHE" with token "cache" and
    /// caption "Cache surfaces".
    /// </summary>
    private static GaugeSpec G(string label, string token, string detail) => new(label, token, detail);
}

/// <summary>
/// The constructor only builds and positions the window. The caller decides when to show it and
/// must call `Update` to put text in it.
/// </summary>
public sealed class ForgeOsdWindow : Window
{
    /// <summary>
    /// Bold first line holding the brand and the finding counts; `Update` rewrites it on every
    /// call.
    /// </summary>
    private readonly TextBlock title;
    /// <summary>
    /// Second line holding the category count and the measurement time, separated from the title by
    /// a 4-unit top margin.
    /// </summary>
    private readonly TextBlock detail;

    public ForgeOsdWindow()
    {
        // The same RGB 45,226,230 colour is repeated for the title, the border outline and the
        // glow. To change the accent, all three must be edited together.
        title = new TextBlock { FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(Color.FromRgb(45, 226, 230)) };
        detail = new TextBlock { Foreground = Brushes.White, Margin = new Thickness(0, 4, 0, 0) };
        // WPF only permits `AllowsTransparency` with `WindowStyle.None`. The transparent
        // background lets the rounded border's corners show what is behind the window.
        // `ShowActivated` false means showing the overlay does not take keyboard focus from the
        // active app. `IsHitTestVisible` false stops the content from hit-testing mouse input. The
        // size is fixed at 700 by 78, so long brand names or large counts can be clipped rather
        // than resizing the window.
        Width = 700; Height = 78; WindowStyle = WindowStyle.None; AllowsTransparency = true; Background = Brushes.Transparent; Topmost = true; ShowInTaskbar = false; ShowActivated = false; IsHitTestVisible = false;
        // A background alpha of 235 out of 255 makes the dark panel about 92% opaque, so the
        // desktop barely shows through. The padding of 18 across and 11 down, plus the 1-unit
        // border, leave about 54 units of height inside the 78-unit window for the two text lines.
        var border = new Border { Background = new SolidColorBrush(Color.FromArgb(235, 8, 14, 24)), BorderBrush = new SolidColorBrush(Color.FromRgb(45, 226, 230)), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(14), Padding = new Thickness(18, 11, 18, 11), Effect = new DropShadowEffect { Color = Color.FromRgb(45, 226, 230), BlurRadius = 18, Opacity = 0.3 } };
        // The title is added before the detail, which fixes the vertical order.
        var stack = new StackPanel(); stack.Children.Add(title); stack.Children.Add(detail);
        border.Child = stack; Content = border;
        // Centres the window horizontally in the primary work area, which excludes the taskbar,
        // and places it 24 units below that area's top. For a 1920-wide work area at Left 0, Left
        // = (1920 − 700) / 2 = 610. The position is computed once, so later changes to the taskbar
        // or resolution do not move the window.
        var work = SystemParameters.WorkArea; Left = work.Left + (work.Width - Width) / 2; Top = work.Top + 24;
    }

    /// <summary>
    /// Sets `TextBlock` text, so it must run on the window's UI thread. Each call fully replaces
    /// the previous summary and keeps nothing between calls.
    /// </summary>
    public void Update(ScanSnapshot s, string brand)
    {
        // "Review" and "Warning" are merged into one review count. The matches are exact and
        // case-sensitive, so a value such as "warning" or "Info" counts only toward the total. For
        // example, findings with risks Critical, Warning, Review and Healthy give a total of 4, a
        // review count of 2 and a critical count of 1.
        int review = s.Findings.Count(x => x.Risk is "Review" or "Warning"), critical = s.Findings.Count(x => x.Risk == "Critical");
        // The brand is inserted as given and is not upper-cased. The three counts come from the
        // same findings list, so review plus critical never exceeds the total.
        title.Text = $"{brand} • {s.Findings.Count} FINDINGS • {review} REVIEW • {critical} CRITICAL";
        // `Distinct` uses default string equality. "Network" and "network" therefore count as two
        // categories, and null categories count as one. The T specifier shows `At` as a time with
        // no date.
        detail.Text = $"{s.Findings.Select(x => x.Category).Distinct().Count()} evidence categories • measured {s.At:T}";
    }
}
