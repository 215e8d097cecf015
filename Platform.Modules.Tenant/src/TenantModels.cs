/*
 * Defines plain record shapes for the organisation hierarchy and its configuration, plus a scope
 * that checks tenant and branch together.
 */
namespace Platform.Modules.Tenant;

public sealed record CompanyDto(Guid Id, string Name, bool IsActive = true);
public sealed record BrandDto(Guid Id, Guid TenantId, string Name, bool IsActive = true);
public sealed record BranchDto(Guid Id, Guid TenantId, Guid BrandId, string Name, string Code, bool IsActive = true);
public sealed record DepartmentDto(Guid Id, Guid TenantId, Guid BranchId, string Name, bool IsActive = true);
public sealed record ConfigurationValue(string Key, string Value);
public sealed record EffectiveConfiguration(IReadOnlyDictionary<string, string> Values);
public sealed record TenantBranchScope(Guid TenantId, Guid? BranchId)
{
    /// <summary>
    /// The tenant must match exactly, and a null branchId passes at any branch. A given branchId
    /// must equal BranchId, so a tenant-wide scope (T, null) rejects Allows(T, B).
    /// </summary>
    public bool Allows(Guid tenantId, Guid? branchId) => TenantId == tenantId && (!branchId.HasValue || BranchId == branchId);
}
