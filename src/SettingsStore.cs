/*
 * Stores settings, action history and the latest scan snapshot as indented JSON files in one data
 * directory, and toggles a per-user Run entry that launches the program with --startup.
 */
using System.IO;using System.Text.Json;using Microsoft.Win32;
namespace UpdateForgeUltimate;
/// <summary>
/// The UPDATEFORGE_DATA environment variable overrides the default folder under local application
/// data. All paths are fixed once, when the class is first used.
/// </summary>
public static class SettingsStore{public static string DataDirectory=>Dir;static readonly string Dir=Environment.GetEnvironmentVariable("UPDATEFORGE_DATA")??Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"VALDETIX Software","UpdateForge Ultimate");static readonly string SettingsFile=Path.Combine(Dir,"settings.json");static readonly string HistoryFile=Path.Combine(Dir,"history.json");static readonly string SnapshotFile=Path.Combine(Dir,"snapshot.json");
/// <summary>
/// A missing, empty or corrupt file yields default settings instead of an exception.
/// </summary>
public static ForgeSettings Load(){try{return File.Exists(SettingsFile)?JsonSerializer.Deserialize<ForgeSettings>(File.ReadAllText(SettingsFile))??new():new();}catch{return new();}}
public static void Save(ForgeSettings s){Directory.CreateDirectory(Dir);File.WriteAllText(SettingsFile,JsonSerializer.Serialize(s,new JsonSerializerOptions{WriteIndented=true}));}
public static List<ActionRecord> LoadHistory(){try{return File.Exists(HistoryFile)?JsonSerializer.Deserialize<List<ActionRecord>>(File.ReadAllText(HistoryFile))??new():new();}catch{return new();}}
/// <summary>
/// Each call reads the whole history, puts the new record first and keeps only the newest 1000
/// before rewriting the file.
/// </summary>
public static void Add(ActionRecord a){var list=LoadHistory();list.Insert(0,a);if(list.Count>1000)list=list.Take(1000).ToList();Directory.CreateDirectory(Dir);File.WriteAllText(HistoryFile,JsonSerializer.Serialize(list,new JsonSerializerOptions{WriteIndented=true}));}
public static void Snapshot(ScanSnapshot s){Directory.CreateDirectory(Dir);File.WriteAllText(SnapshotFile,JsonSerializer.Serialize(s,new JsonSerializerOptions{WriteIndented=true}));}
/// <summary>
/// The value quotes the executable path and adds --startup. Deleting passes false, so a missing
/// value is not an error, and if the Run key cannot be opened nothing happens.
/// </summary>
public static void SetStartup(bool on,string name){using var k=Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run",true);if(on)k?.SetValue(name,$"\"{Environment.ProcessPath}\" --startup");else k?.DeleteValue(name,false);}}
