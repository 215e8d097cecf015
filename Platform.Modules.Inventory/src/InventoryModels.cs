/*
 * Plain record shapes for warehouses, stock movements and recipes, plus the request that creates a
 * warehouse under an idempotency key.
 */
using Platform.Shared.Contracts;

namespace Platform.Modules.Inventory;

public sealed record WarehouseDto(Guid Id, Guid TenantId, Guid BranchId, string Name);
public sealed record StockMovementDto(Guid Id, Guid TenantId, Guid BranchId, Guid WarehouseId, Guid ProductId, decimal Quantity, StockMovementKind Kind, Guid ReferenceId, DateTimeOffset OccurredAt);
public sealed record RecipeDto(Guid ProductId, IReadOnlyList<(Guid ProductId, decimal Quantity)> Lines);
public sealed record CreateWarehouseRequest(Guid TenantId, Guid BranchId, string Name, IdempotencyKey IdempotencyKey) : IIdempotentRequest;
