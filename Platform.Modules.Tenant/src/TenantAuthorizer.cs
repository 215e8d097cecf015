/*
 * Answers access questions by comparing requested ids with the injected current tenant and branch
 * contexts, which are read on each call.
 */
using Platform.Modules.Inventory;
using Platform.Shared.Contracts;

namespace Platform.Modules.Tenant;

public sealed class TenantAuthorizer : ITenantAuthorizer, IInventoryAuthorization
{
    private ITenantContext _tenant;
    private IBranchContext _branch;

    public TenantAuthorizer(ITenantContext tenant, IBranchContext branch)
    {
        _tenant = tenant;
        _branch = branch;
    }

    public bool CanAccessTenant(Guid tenantId) => _tenant.TenantId == tenantId;

    /// <summary>
    /// Branch access needs the tenant check to pass first, so a matching branch id under another
    /// tenant is refused.
    /// </summary>
    public bool CanAccessBranch(Guid tenantId, Guid branchId) => CanAccessTenant(tenantId) && _branch.BranchId == branchId;

    public bool CanAccess(Guid tenantId, Guid branchId) => CanAccessBranch(tenantId, branchId);
}
