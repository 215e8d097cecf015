/*
 * Contracts shared by every module: the clock, tenant and branch contexts, idempotency keys, id
 * generation, results, money, paging and permission names.
 */
namespace Platform.Shared.Contracts;

public interface IClock { DateTimeOffset UtcNow { get; } }
public interface ITenantContext { Guid TenantId { get; } }
public interface IBranchContext { Guid BranchId { get; } }
public sealed record IdempotencyKey(string Value);
public interface IIdempotentRequest { IdempotencyKey IdempotencyKey { get; } }
public sealed record Error(string Code, string Message);
public sealed record PageRequest(int PageSize = 50);

public static class IdGenerator
{
    public static Guid NewId() => Guid.NewGuid();
}

public static class PermissionNames
{
    public static string Create(string resource, string action) => $"{resource}.{action}";
}

public sealed record Result<T>(bool IsSuccess, T? Value, Error? Error)
{
    public static Result<T> Success(T value) => new(true, value, null);
    public static Result<T> Failure(string code, string message) => new(false, default, new Error(code, message));
}

public sealed record Money(decimal Amount, string Currency)
{
    /// <summary>
    /// Midpoints round away from zero, so 12.345 becomes 12.35; the currency is kept.
    /// </summary>
    public Money Round(int decimals) => this with { Amount = Math.Round(Amount, decimals, MidpointRounding.AwayFromZero) };
}
