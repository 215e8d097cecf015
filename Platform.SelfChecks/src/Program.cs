/*
 * Runs a fixed table of named checks in order, each a delegate that signals failure by throwing,
 * usually through the local Assert helpers. The loop catches every exception, prints PASS or FAIL
 * with the message, and counts failures. That count is returned as the process exit code, so zero
 * means every check passed. Each check builds its own objects, so no state carries over between
 * them.
 */
using Platform.Modules.Tenant;
using Platform.Shared.Contracts;
using Platform.Shared.Core;

var tests = new (string Name, Action Body)[]
{
    ("Money rounds away from zero", () => Assert.Equal(12.35m, new Money(12.345m, "TRY").Round(2).Amount)),
    ("Money preserves currency", () => Assert.Equal("EUR", new Money(1m, "EUR").Currency)),
    ("Result success", () => Assert.True(Result<int>.Success(4).IsSuccess)),
    ("Result failure", () => Assert.Equal("invalid", Result<int>.Failure("invalid", "bad").Error!.Code)),
    ("Tenant context isolates value", () =>
    {
        var context = new TenantContext();
        Assert.False(context.IsAvailable);
        var id = Guid.NewGuid();
        context.Set(id);
        Assert.Equal(id, context.TenantId);
        // After Clear the context must report unavailable again, just as a newly constructed one
        // does.
        context.Clear();
        Assert.False(context.IsAvailable);
    }),
    ("Branch context stores branch", () =>
    {
        var id = Guid.NewGuid();
        var context = new BranchContext(id);
        Assert.Equal(id, context.BranchId);
    }),
    ("Permission convention", () => Assert.Equal("order.create", PermissionNames.Create("order", "create"))),
    ("Clock returns UTC", () => Assert.Equal(TimeSpan.Zero, new SystemClock().UtcNow.Offset)),
    ("Page request defaults", () => Assert.Equal(50, new PageRequest().PageSize)),
    ("Tenant configuration inherits and overrides", () =>
    {
        var company = IdGenerator.NewId();
        var brand = IdGenerator.NewId();
        var branch = IdGenerator.NewId();
        var registry = new TenantRegistry();
        registry.AddCompany(new CompanyDto(company, "Acme", true));
        registry.AddBrand(new BrandDto(brand, company, "Main", true));
        registry.AddBranch(new BranchDto(branch, company, brand, "HQ", "HQ", true));
        registry.SetConfiguration("company", company, new ConfigurationValue("currency", "TRY"));
        registry.SetConfiguration("brand", brand, new ConfigurationValue("currency", "EUR"));
        registry.SetConfiguration("branch", branch, new ConfigurationValue("timezone", "Europe/Istanbul"));
        // Company sets currency TRY and brand overrides it with EUR, while branch adds only
        // timezone. Resolving for the branch must therefore yield EUR plus the branch timezone:
        // the more specific level wins per key, and the other keys are merged in.
        var resolved = registry.ResolveConfiguration(company, branch);
        Assert.Equal("EUR", resolved.Values["currency"]);
        Assert.Equal("Europe/Istanbul", resolved.Values["timezone"]);
    }),
    ("Tenant authorizer requires tenant and branch", () =>
    {
        var tenant = IdGenerator.NewId();
        var branch = IdGenerator.NewId();
        var authorizer = new TenantAuthorizer(new TenantContext(tenant), new BranchContext(branch));
        Assert.True(authorizer.CanAccessTenant(tenant));
        Assert.True(authorizer.CanAccessBranch(tenant, branch));
        // Branch matches but tenant differs, so access must be denied.
        Assert.False(authorizer.CanAccessBranch(IdGenerator.NewId(), branch));
    }),
};

var failures = 0;
foreach (var test in tests)
{
    // Catching here keeps one failing check from stopping the rest.
    try
    {
        test.Body();
        Console.WriteLine($"PASS {test.Name}");
    }
    catch (Exception exception)
    {
        failures++;
        Console.Error.WriteLine($"FAIL {test.Name}: {exception.Message}");
    }
}

// A top-level return value becomes the exit code.
return failures;

static class Assert
{
    public static void True(bool value)
    {
        if (!value) throw new InvalidOperationException("Expected true");
    }

    public static void False(bool value)
    {
        if (value) throw new InvalidOperationException("Expected false");
    }

    public static void Equal<T>(T expected, T actual)
    {
        // The default comparer handles null values without throwing.
        if (!EqualityComparer<T>.Default.Equals(expected, actual))
        {
            throw new InvalidOperationException($"Expected {expected}, got {actual}");
        }
    }
}
