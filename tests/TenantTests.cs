/*
 * Tenant registry rules, layered configuration and branch scopes, used as the Platform.SelfChecks
 * program uses the registry.
 */
using Platform.Modules.Tenant;

namespace Platform.Tests;

public sealed class TenantTests
{
    /// <summary>
    /// The constructor builds one company, brand and branch chain for every test, and the branch
    /// names both its company and its brand.
    /// </summary>
    private readonly Guid _company = Guid.NewGuid(), _brand = Guid.NewGuid(), _branch = Guid.NewGuid();
    private readonly TenantRegistry _registry = new();

    public TenantTests()
    {
        _registry.AddCompany(new CompanyDto(_company, "Acme"));
        _registry.AddBrand(new BrandDto(_brand, _company, "Main"));
        _registry.AddBranch(new BranchDto(_branch, _company, _brand, "HQ", "HQ"));
    }

    [Fact]
    public void Registry_refuses_missing_inactive_or_foreign_parents_and_duplicates()
    {
        var inactive = Guid.NewGuid();
        _registry.AddCompany(new CompanyDto(inactive, "Old", false));
        // Here the brand's company is unknown.
        Assert.Throws<InvalidOperationException>(() => _registry.AddBrand(new BrandDto(Guid.NewGuid(), Guid.NewGuid(), "X")));
        // A third argument of false makes the company inactive, so a branch or department under it
        // is refused.
        Assert.Throws<InvalidOperationException>(() => _registry.AddBranch(new BranchDto(Guid.NewGuid(), inactive, _brand, "X", "X")));
        Assert.Throws<InvalidOperationException>(() => _registry.AddDepartment(new DepartmentDto(Guid.NewGuid(), inactive, _branch, "X")));
        var other = Guid.NewGuid();
        _registry.AddCompany(new CompanyDto(other, "Other"));
        // The brand and branch belong to the first company, so pairing them with another company
        // is refused.
        Assert.Throws<InvalidOperationException>(() => _registry.AddBranch(new BranchDto(Guid.NewGuid(), other, _brand, "X", "X")));
        Assert.Throws<InvalidOperationException>(() => _registry.AddDepartment(new DepartmentDto(Guid.NewGuid(), other, _branch, "X")));
        // Reusing an existing brand id raises ArgumentException, not the InvalidOperationException
        // used for parent problems.
        Assert.Throws<ArgumentException>(() => _registry.AddBrand(new BrandDto(_brand, _company, "Again")));
    }

    [Fact]
    public void Configuration_merges_levels_case_insensitively_with_the_department_last_and_only_within_the_tenant()
    {
        var department = Guid.NewGuid();
        _registry.AddDepartment(new DepartmentDto(department, _company, _branch, "Kitchen"));
        // A capitalised level name is refused, while the configuration keys below match regardless
        // of case.
        Assert.Throws<ArgumentException>(() => _registry.SetConfiguration("Company", _company, new ConfigurationValue("theme", "x")));
        _registry.SetConfiguration("company", _company, new ConfigurationValue("Theme", "dark"));
        _registry.SetConfiguration("branch", _branch, new ConfigurationValue("theme", "light"));
        _registry.SetConfiguration("department", department, new ConfigurationValue("printer", "p1"));
        _registry.SetConfiguration("branch", _branch, new ConfigurationValue("printer", "p0"));
        // Branch "light" overrides company "dark" for the same key written in a different case,
        // "THEME" finds it, and the two spellings count as one key, giving 2 keys. Department "p1"
        // beats branch "p0" even though it was written first, so level decides, not write order.
        var values = _registry.ResolveConfiguration(_company, _branch, department).Values;
        Assert.Equal(("light", "p1", 2), (values["THEME"], values["printer"], values.Count));
        var other = Guid.NewGuid();
        _registry.AddCompany(new CompanyDto(other, "Other"));
        // The branch and the department belong to the first company, so resolving them under
        // another company is refused, even when only the department is given.
        Assert.Throws<InvalidOperationException>(() => _registry.ResolveConfiguration(other, _branch));
        Assert.Throws<InvalidOperationException>(() => _registry.ResolveConfiguration(other, null, department));
    }

    [Fact]
    public void An_unknown_branch_still_merges_its_own_settings()
    {
        var unknown = Guid.NewGuid();
        _registry.SetConfiguration("brand", _brand, new ConfigurationValue("currency", "EUR"));
        _registry.SetConfiguration("branch", unknown, new ConfigurationValue("timezone", "UTC"));
        // For a branch that was never registered, its own timezone is still returned, but the
        // brand-level currency is not.
        var values = _registry.ResolveConfiguration(_company, unknown).Values;
        Assert.Equal(("UTC", false), (values["timezone"], values.ContainsKey("currency")));
    }

    [Fact]
    public void Scope_allows_tenant_wide_without_branch_and_exact_branch_only()
    {
        // A scope with no branch allows only requests with no branch, and a scope with a branch
        // needs both the tenant and the branch to match.
        Assert.True(new TenantBranchScope(_company, null).Allows(_company, null));
        Assert.True(new TenantBranchScope(_company, _branch).Allows(_company, _branch));
        Assert.False(new TenantBranchScope(_company, null).Allows(_company, _branch));
        Assert.False(new TenantBranchScope(_company, _branch).Allows(Guid.NewGuid(), _branch));
    }
}
