/*
 * Inventory jobs run the way a caller runs them: an InventoryService guarded by a TenantAuthorizer
 * over one tenant and branch.
 */
using Platform.Modules.Inventory;
using Platform.Modules.Tenant;
using Platform.Shared.Contracts;
using Platform.Shared.Core;

namespace Platform.Tests;

/// <summary>
/// Each test uses the service only through its public calls and then checks results, balances and
/// the Movements list, so the expectations below cover only behaviour a caller can observe.
/// </summary>
public sealed class InventoryTests
{
    /// <summary>
    /// xUnit creates a new instance for every fact, so each test gets fresh tenant, branch and
    /// product ids and a service with no earlier warehouses, movements or keys.
    /// </summary>
    private readonly Guid _tenant = Guid.NewGuid(), _branch = Guid.NewGuid(), _product = Guid.NewGuid();
    private readonly TenantContext _context;
    private readonly InventoryService _service;

    public InventoryTests()
    {
        // The context stays in a field because some tests switch the current tenant with Set, and
        // the authorizer holds this same instance, so the switch changes what the service accepts.
        _context = new TenantContext(_tenant);
        _service = new InventoryService(new TenantAuthorizer(_context, new BranchContext(_branch)));
    }

    /// <summary>
    /// A random key per call keeps unrelated requests from being taken as repeats of each other.
    /// </summary>
    private static IdempotencyKey Key() => new(Guid.NewGuid().ToString());
    private Guid Warehouse(string name = "Main") => _service.CreateWarehouse(new CreateWarehouseRequest(_tenant, _branch, name, Key())).Id;
    /// <summary>
    /// A purchase gets a new reference id and, unless a key is passed, a new key; passing a key
    /// lets a test send the same request again on purpose.
    /// </summary>
    private StockMovementDto Purchase(Guid warehouse, decimal quantity, IdempotencyKey? key = null) =>
        _service.Append(new AppendStockRequest(_tenant, _branch, warehouse, _product, quantity, StockMovementKind.Purchase, Guid.NewGuid(), key ?? Key()));

    [Fact]
    public void Warehouses_are_trimmed_listed_and_retried_after_a_blank_name()
    {
        var created = _service.CreateWarehouse(new CreateWarehouseRequest(_tenant, _branch, "  Cellar ", Key()));
        Assert.Equal("Cellar", created.Name);
        Assert.Equal([created], _service.Warehouses(_tenant, _branch));
        // The blank name is refused without using up the key, so the retry with the same key
        // creates a warehouse named Retry instead of repeating the failure.
        var key = Key();
        Assert.Throws<ArgumentException>(() => _service.CreateWarehouse(new CreateWarehouseRequest(_tenant, _branch, " ", key)));
        Assert.Equal("Retry", _service.CreateWarehouse(new CreateWarehouseRequest(_tenant, _branch, "Retry", key)).Name);
    }

    [Fact]
    public void Balance_is_the_signed_sum_and_bad_movements_are_refused()
    {
        var warehouse = Warehouse();
        // A purchase of 10 and an adjustment of -3 sum to a balance of 7, while a product with no
        // movements reads as 0 rather than failing.
        Purchase(warehouse, 10);
        _service.Adjust(new AdjustStockRequest(_tenant, _branch, warehouse, _product, -3, Guid.NewGuid(), "broken", Key()));
        Assert.Equal(7, _service.Balance(_tenant, _branch, warehouse, _product));
        Assert.Equal(0, _service.Balance(_tenant, _branch, warehouse, Guid.NewGuid()));
        // A zero quantity and a blank reason are both refused and write nothing, so only the
        // purchase and the adjustment remain, giving a count of 2.
        Assert.Throws<ArgumentException>(() => Purchase(warehouse, 0));
        Assert.Throws<ArgumentException>(() => _service.Adjust(new AdjustStockRequest(_tenant, _branch, warehouse, _product, 1, Guid.NewGuid(), " ", Key())));
        Assert.Equal(2, _service.Movements.Count);
    }

    [Fact]
    public void Transfer_moves_stock_under_one_id_and_writes_nothing_for_a_foreign_destination()
    {
        var source = Warehouse();
        var destination = Warehouse("Store");
        Purchase(source, 10);
        var transferId = Guid.NewGuid();
        // Moving 4 writes a source leg of -4 and then a destination leg of +4, both carrying the
        // transfer id, leaving 10 - 4 = 6 at the source and 0 + 4 = 4 at the destination.
        var moved = _service.Transfer(new TransferStockRequest(_tenant, _branch, source, destination, _product, 4, transferId, Key()));
        Assert.Equal([-4m, 4m], moved.Select(x => x.Quantity));
        Assert.All(moved, x => Assert.Equal(transferId, x.ReferenceId));
        Assert.Equal(6, _service.Balance(_tenant, _branch, source, _product));
        Assert.Equal(4, _service.Balance(_tenant, _branch, destination, _product));
        // An unknown destination throws KeyNotFoundException and neither leg is written, so the
        // count stays at the purchase plus two legs, 3.
        Assert.Throws<KeyNotFoundException>(() => _service.Transfer(new TransferStockRequest(_tenant, _branch, source, Guid.NewGuid(), _product, 1, Guid.NewGuid(), Key())));
        Assert.Equal(3, _service.Movements.Count);
    }

    [Fact]
    public void Consumption_follows_recipes_and_bad_recipes_are_refused()
    {
        var warehouse = Warehouse();
        var dish = Guid.NewGuid();
        _service.SetRecipe(_tenant, _branch, new RecipeDto(dish, [(_product, 0.2m)]));
        var order = Guid.NewGuid();
        // Three dishes at 0.2 each give one Sale movement of -0.6 with the order as reference, and
        // the line whose product has no recipe adds no movement.
        var used = _service.Consume(new ConsumeRequest(_tenant, _branch, warehouse, order, [(dish, 3m), (Guid.NewGuid(), 5m)], Key()));
        var movement = Assert.Single(used);
        Assert.Equal((-0.6m, StockMovementKind.Sale, order), (movement.Quantity, movement.Kind, movement.ReferenceId));
        // An empty recipe and a line with zero quantity are both refused.
        Assert.Throws<ArgumentException>(() => _service.SetRecipe(_tenant, _branch, new RecipeDto(dish, [])));
        Assert.Throws<ArgumentException>(() => _service.SetRecipe(_tenant, _branch, new RecipeDto(dish, [(_product, 0m)])));
    }

    [Fact]
    public void A_repeated_key_returns_the_first_result_only_in_its_scope_and_operation_and_a_blank_key_is_refused()
    {
        var warehouse = Warehouse();
        var key = Key();
        var first = Purchase(warehouse, 5, key);
        // The repeat returns the first movement object itself, and its quantity of 9 is ignored,
        // so only one movement exists.
        Assert.Same(first, Purchase(warehouse, 9, key));
        Assert.Single(_service.Movements);
        Assert.Throws<ArgumentException>(() => Purchase(warehouse, 5, new IdempotencyKey(" ")));
        // The same key under Adjust is a separate operation, so it runs instead of returning the
        // purchase.
        Assert.Equal(StockMovementKind.Adjustment, _service.Adjust(new AdjustStockRequest(_tenant, _branch, warehouse, _product, 1, Guid.NewGuid(), "found", key)).Kind);
        var other = Guid.NewGuid();
        // After the switch, the same key still creates a warehouse and a purchase for the other
        // tenant. The count of 3, made up of the first purchase, the adjustment and this purchase,
        // shows Movements spans tenants.
        _context.Set(other);
        var otherWarehouse = _service.CreateWarehouse(new CreateWarehouseRequest(other, _branch, "Other", key)).Id;
        Assert.Equal(other, _service.Append(new AppendStockRequest(other, _branch, otherWarehouse, _product, 5, StockMovementKind.Purchase, Guid.NewGuid(), key)).TenantId);
        Assert.Equal(3, _service.Movements.Count);
    }

    [Fact]
    public void Another_tenant_or_branch_is_refused_and_does_not_see_the_warehouse()
    {
        var warehouse = Warehouse();
        var otherTenant = Guid.NewGuid();
        // While the context holds the first tenant, a request naming another tenant or an unknown
        // branch throws UnauthorizedAccessException.
        Assert.Throws<UnauthorizedAccessException>(() => _service.Warehouses(otherTenant, _branch));
        Assert.Throws<UnauthorizedAccessException>(() => _service.CreateWarehouse(new CreateWarehouseRequest(_tenant, Guid.NewGuid(), "X", Key())));
        Assert.Throws<UnauthorizedAccessException>(() => _service.Balance(otherTenant, _branch, warehouse, _product));
        Assert.Throws<UnauthorizedAccessException>(() => _service.SetRecipe(_tenant, Guid.NewGuid(), new RecipeDto(_product, [(_product, 1m)])));
        _context.Set(otherTenant);
        // Once the other tenant is current, the first tenant's warehouse cannot be found, which is
        // different from the 0 returned for an unknown product.
        Assert.Throws<KeyNotFoundException>(() => _service.Balance(otherTenant, _branch, warehouse, _product));
    }
}
