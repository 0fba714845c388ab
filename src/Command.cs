/*
 * Starts the Windows command-line programs that ProductAdapter uses, with their output redirected
 * and no window. Run maps the exit code to a ToolResult and returns a program that cannot be
 * started as a failed result carrying the exception's message. Ps hands a script to PowerShell as
 * Base64 of its UTF-16LE bytes (-EncodedCommand), so quotes inside it need no escaping, and returns
 * its standard output, or "" when it fails.
 */
using System.Diagnostics; using System.Text;
namespace UpdateForgeUltimate;
public static class Command{
public static async Task<ToolResult> Run(string file,string arguments,CancellationToken ct){var(code,output,error)=await Exec(file,arguments,ct);return code is not int c?new(false,error,""):new(c==0,c==0?$"{file} completed.":$"{file} exited with code {c}.",output+error);}
public static async Task<string> Ps(string script,CancellationToken ct){var(code,output,_)=await Exec("powershell.exe","-NoProfile -ExecutionPolicy Bypass -EncodedCommand "+Convert.ToBase64String(Encoding.Unicode.GetBytes(script)),ct);return code==0?output:"";}
/// <summary>
/// Both streams are read while the program runs, so a full pipe cannot stall it. A null exit code
/// means the program could not be started, and the error text is then the exception's message.
/// </summary>
static async Task<(int? code,string output,string error)> Exec(string file,string arguments,CancellationToken ct){Process p;try{p=Process.Start(new ProcessStartInfo(file,arguments){RedirectStandardOutput=true,RedirectStandardError=true,UseShellExecute=false,CreateNoWindow=true})!;}catch(Exception e){return(null,"",e.Message);}using(p){var output=p.StandardOutput.ReadToEndAsync(ct);var error=p.StandardError.ReadToEndAsync(ct);await p.WaitForExitAsync(ct);return(p.ExitCode,await output,await error);}}}
