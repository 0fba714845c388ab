/*
 * Immutable records carry scan findings, tool descriptions, tool results and action log entries,
 * while mutable classes hold a scan snapshot and user settings with defaults.
 */
using System;
using System.Collections.Generic;

namespace UpdateForgeUltimate;

/// <summary>
/// Key joins Category, Name and Path with "|", so a finding in category A named B at path C gets
/// the key "A|B|C".
/// </summary>
public sealed record Finding(string Category,string Name,string Status,string Value,string Details,string Path,string Risk){public string Key=>Category+"|"+Name+"|"+Path;}
public sealed record ToolSpec(string Id,string Name,string Description,bool Risky,bool RequiresAdmin);
public sealed record ToolResult(bool Success,string Message,string Output="");
public sealed record ActionRecord(DateTime At,string Tool,string Target,bool Success,string Message);
public sealed record GaugeSpec(string Label,string Token,string Detail);
/// <summary>
/// A new snapshot is stamped with the local time, an empty findings list and an empty error string.
/// </summary>
public sealed class ScanSnapshot{public DateTime At{get;set;}=DateTime.Now;public List<Finding> Findings{get;set;}=[];public string Error{get;set;}="";}
public sealed class ForgeSettings{public string Root{get;set;}="";public string Endpoints{get;set;}="";public bool StartWithWindows{get;set;}
    public bool CloseToTray { get; set; } = true;

    /// <summary>
    /// By default the companion is "Robot", monitoring refreshes every 5 minutes, and admin,
    /// display and companion options are off.
    /// </summary>
    public string PetCharacter { get; set; } = "Robot";public bool AlwaysAdmin{get;set;}public bool OsdEnabled{get;set;}public bool PetEnabled{get;set;}public bool Monitor{get;set;}=true;public int RefreshMinutes{get;set;}=5;
}
