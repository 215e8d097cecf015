/*
 * Contract for deciding whether a tenant or branch may be accessed.
 */
namespace Platform.Modules.Tenant;
public interface ITenantAuthorizer { bool CanAccessTenant(Guid tenantId); bool CanAccessBranch(Guid tenantId, Guid branchId); }
