/*
 * Contract each product module implements: display strings and a tool list, a cancellable scan
 * returning a snapshot, and running a named tool on one finding.
 */
namespace UpdateForgeUltimate;

public interface IProductAdapter
{
    string Product { get; }
    string Brand { get; }
    string Tagline { get; }
    string InventoryTitle { get; }
    IReadOnlyList<ToolSpec> Tools { get; }
    Task<ScanSnapshot> ScanAsync(ForgeSettings settings, CancellationToken ct = default);
    Task<ToolResult> RunAsync(string toolId, Finding? target, ForgeSettings settings, CancellationToken ct = default);
}
