/*
 * Four immutable request records describe stock operations; each is scoped by tenant and branch,
 * carries its own IdempotencyKey and implements IIdempotentRequest. They hold data only, with no
 * checks of their own.
 */
using System;
using System.Collections.Generic;
using Platform.Shared.Contracts;

namespace Platform.Modules.Inventory;

public sealed record AppendStockRequest(
    Guid TenantId,
    Guid BranchId,
    Guid WarehouseId,
    Guid ProductId,
    decimal Quantity,
    StockMovementKind Kind,
    Guid ReferenceId,
    IdempotencyKey IdempotencyKey) : IIdempotentRequest;

/// <summary>
/// One request names both the source and the destination warehouse under a single TransferId and
/// key.
/// </summary>
public sealed record TransferStockRequest(
    Guid TenantId,
    Guid BranchId,
    Guid SourceWarehouseId,
    Guid DestinationWarehouseId,
    Guid ProductId,
    decimal Quantity,
    Guid TransferId,
    IdempotencyKey IdempotencyKey) : IIdempotentRequest;

public sealed record AdjustStockRequest(
    Guid TenantId,
    Guid BranchId,
    Guid WarehouseId,
    Guid ProductId,
    decimal Quantity,
    Guid AdjustmentId,
    string Reason,
    IdempotencyKey IdempotencyKey) : IIdempotentRequest;

/// <summary>
/// Unlike the other records, one request covers several products, pairing each ProductId with a
/// Quantity under one OrderId.
/// </summary>
public sealed record ConsumeRequest(
    Guid TenantId,
    Guid BranchId,
    Guid WarehouseId,
    Guid OrderId,
    IReadOnlyList<(Guid ProductId, decimal Quantity)> Lines,
    IdempotencyKey IdempotencyKey) : IIdempotentRequest;
