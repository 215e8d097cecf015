/*
 * Default implementations of the shared contracts: the system clock and the current tenant and
 * branch contexts.
 */
using Platform.Shared.Contracts;

namespace Platform.Shared.Core;

public sealed class SystemClock : IClock
{
    public DateTimeOffset UtcNow => DateTimeOffset.UtcNow;
}

/// <summary>
/// Holds the current tenant; a context made without one, or cleared, is not available.
/// </summary>
public sealed class TenantContext : ITenantContext
{
    private Guid? _tenantId;

    public TenantContext() { }

    public TenantContext(Guid tenantId) => _tenantId = tenantId;

    public bool IsAvailable => _tenantId.HasValue;

    public Guid TenantId => _tenantId ?? throw new InvalidOperationException("Tenant context is not available.");

    public void Set(Guid tenantId) => _tenantId = tenantId;

    public void Clear() => _tenantId = null;
}

public sealed record BranchContext(Guid BranchId) : IBranchContext;
