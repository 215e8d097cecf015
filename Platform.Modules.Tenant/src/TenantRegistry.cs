/*
 * Registers companies, brands, branches and departments by id. A brand, branch or department is
 * rejected if its company is missing or inactive. A branch or department is also rejected if its
 * parent belongs to another tenant. Settings are stored per level and id, and ResolveConfiguration
 * layers them company, brand, branch, then department.
 */
using Platform.Shared.Contracts;

namespace Platform.Modules.Tenant;

public sealed class TenantRegistry
{
    private readonly Dictionary<Guid, CompanyDto> _companies = [];
    private readonly Dictionary<Guid, BrandDto> _brands = [];
    private readonly Dictionary<Guid, BranchDto> _branches = [];
    private readonly Dictionary<Guid, DepartmentDto> _departments = [];
    /// <summary>
    /// Keyed by level name and entity id. Inner keys use the default case-sensitive comparer, so
    /// "Theme" and "theme" are stored separately here.
    /// </summary>
    private readonly Dictionary<(string Level, Guid Id), Dictionary<string, string>> _configuration = [];
    /// <summary>
    /// Dictionary.Add throws on a duplicate id in any of these Add methods. A company is not itself
    /// checked for being active.
    /// </summary>
    public void AddCompany(CompanyDto company) => _companies.Add(company.Id, company);
    public void AddBrand(BrandDto brand) { EnsureTenant(brand.TenantId); _brands.Add(brand.Id, brand); }
    public void AddBranch(BranchDto branch) { EnsureTenant(branch.TenantId); if (!_brands.TryGetValue(branch.BrandId, out var b) || b.TenantId != branch.TenantId) throw new InvalidOperationException("Brand does not belong to tenant."); _branches.Add(branch.Id, branch); }
    public void AddDepartment(DepartmentDto department) { EnsureTenant(department.TenantId); if (!_branches.TryGetValue(department.BranchId, out var b) || b.TenantId != department.TenantId) throw new InvalidOperationException("Branch does not belong to tenant."); _departments.Add(department.Id, department); }
    /// <summary>
    /// Level must be one of the four exact lowercase names. A later value for the same key replaces
    /// the earlier one.
    /// </summary>
    public void SetConfiguration(string level, Guid id, ConfigurationValue value) { if (level is not ("company" or "brand" or "branch" or "department")) throw new ArgumentException("Unsupported configuration level.", nameof(level)); if (!_configuration.TryGetValue((level, id), out var v)) _configuration[(level, id)] = v = []; v[value.Key] = value.Value; }
    public EffectiveConfiguration ResolveConfiguration(Guid tenantId, Guid? branchId = null, Guid? departmentId = null)
    {
        // The result is case-insensitive, so company "Theme"=dark followed by branch "theme"=light
        // yields one entry, light.
        EnsureTenant(tenantId); var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Merge("company", tenantId, result);
        // The brand comes from the registered branch. An unknown branch id skips the brand layer,
        // but that branch's own settings still merge. A branch or department registered under
        // another tenant is refused.
        Guid? brandId = branchId.HasValue && _branches.TryGetValue(branchId.Value, out var b) ? (b.TenantId == tenantId ? b.BrandId : throw new InvalidOperationException("Branch does not belong to tenant.")) : null;
        if (brandId is { } brand) Merge("brand", brand, result);
        if (branchId is { } branch) Merge("branch", branch, result);
        if (departmentId is { } dep) { if (_departments.TryGetValue(dep, out var d) && d.TenantId != tenantId) throw new InvalidOperationException("Department does not belong to tenant."); Merge("department", dep, result); }
        return new EffectiveConfiguration(result);
    }
    private void EnsureTenant(Guid tenantId) { if (!_companies.TryGetValue(tenantId, out var c) || !c.IsActive) throw new InvalidOperationException("Tenant does not exist or is inactive."); }
    /// <summary>
    /// Each call overwrites matching keys, so the order of Merge calls sets precedence.
    /// </summary>
    private void Merge(string level, Guid id, Dictionary<string, string> target) { if (_configuration.TryGetValue((level, id), out var values)) foreach (var item in values) target[item.Key] = item.Value; }
}
