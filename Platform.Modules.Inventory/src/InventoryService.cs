/*
 * An in-memory stock ledger for warehouses, recipes and stock movements, where a product's balance
 * is the sum of its signed movement quantities. Methods that take a tenant and branch first check
 * access through the injected authorization. CreateWarehouse, Append, Transfer, Adjust and Consume
 * then run through Execute, which stores each result under its tenant, branch, operation and
 * idempotency key, so a repeated key in the same scope and operation returns the first result and
 * appends nothing. AppendCore is the one place where movements are
 * created, and it first confirms that the warehouse lies in the same tenant and branch.
 */
namespace Platform.Modules.Inventory;
using Platform.Shared.Contracts;
using System.Runtime.CompilerServices;

public enum StockMovementKind { Sale,Purchase,Transfer,Waste,Count,Adjustment,Return,Production }
public interface IInventoryAuthorization { bool CanAccess(Guid tenantId,Guid branchId); }
public sealed class InventoryService
{
 /// <summary>
 /// Recipes are keyed by product id alone, so a later SetRecipe for the same product replaces the
 /// earlier one. One idempotency map serves every operation and stores results boxed as object.
 /// </summary>
 readonly IInventoryAuthorization _authorization;readonly IClock _clock;readonly List<WarehouseDto> _warehouses=[];readonly List<StockMovementDto> _movements=[];readonly Dictionary<Guid,RecipeDto> _recipes=[];readonly Dictionary<string,object> _idempotent=new(StringComparer.Ordinal);
 /// <summary>
 /// The clock stamps each movement; when none is given, the current system UTC time is used.
 /// </summary>
 public InventoryService(IInventoryAuthorization authorization,IClock? clock=null){_authorization=authorization;_clock=clock??new SystemClock();}
 public IReadOnlyList<StockMovementDto> Movements=>_movements.AsReadOnly();
 /// <summary>
 /// A blank name throws inside Execute, before anything is cached, so a retry with the same key
 /// runs again.
 /// </summary>
 public WarehouseDto CreateWarehouse(CreateWarehouseRequest request){Authorize(request.TenantId,request.BranchId);return Execute(request.TenantId,request.BranchId,request.IdempotencyKey,()=>{if(string.IsNullOrWhiteSpace(request.Name))throw new ArgumentException("Warehouse name is required.",nameof(request));var w=new WarehouseDto(IdGenerator.NewId(),request.TenantId,request.BranchId,request.Name.Trim());_warehouses.Add(w);return w;});}
 public IReadOnlyList<WarehouseDto> Warehouses(Guid tenantId,Guid branchId){Authorize(tenantId,branchId);return _warehouses.Where(x=>x.TenantId==tenantId&&x.BranchId==branchId).ToArray();}
 /// <summary>
 /// A recipe needs at least one line, and every quantity must be above zero. No idempotency key is
 /// used here.
 /// </summary>
 public void SetRecipe(Guid tenantId,Guid branchId,RecipeDto recipe){Authorize(tenantId,branchId);if(recipe.Lines.Count==0||recipe.Lines.Any(x=>x.Quantity<=0))throw new ArgumentException("Recipe quantities must be positive.",nameof(recipe));_recipes[recipe.ProductId]=recipe;}
 public StockMovementDto Append(AppendStockRequest request)
 {
  Authorize(request.TenantId,request.BranchId);
  // Quantity is signed: positive adds stock and negative removes it. Zero is rejected before
  // Execute runs.
  if(request.Quantity==0)throw new ArgumentException("Quantity cannot be zero.",nameof(request));
  return Execute(request.TenantId,request.BranchId,request.IdempotencyKey,()=>AppendCore(request.TenantId,request.BranchId,request.WarehouseId,request.ProductId,request.Quantity,request.Kind,request.ReferenceId));
 }
 public IReadOnlyList<StockMovementDto> Transfer(TransferStockRequest request)
 {
  Authorize(request.TenantId,request.BranchId);if(request.Quantity<=0)throw new ArgumentException("Quantity must be positive.",nameof(request));
  return Execute<IReadOnlyList<StockMovementDto>>(request.TenantId,request.BranchId,request.IdempotencyKey,()=>
  {
   // Both warehouses are checked before either movement is written, so a bad destination never
   // leaves a one-sided transfer.
   EnsureWarehouse(request.SourceWarehouseId,request.TenantId,request.BranchId);EnsureWarehouse(request.DestinationWarehouseId,request.TenantId,request.BranchId);
   // Moving 5 units writes -5 at the source and +5 at the destination, both carrying the same
   // TransferId.
   return [AppendCore(request.TenantId,request.BranchId,request.SourceWarehouseId,request.ProductId,-request.Quantity,StockMovementKind.Transfer,request.TransferId),AppendCore(request.TenantId,request.BranchId,request.DestinationWarehouseId,request.ProductId,request.Quantity,StockMovementKind.Transfer,request.TransferId)];
  });
 }
 public StockMovementDto Adjust(AdjustStockRequest request)
 {
  Authorize(request.TenantId,request.BranchId);if(string.IsNullOrWhiteSpace(request.Reason))throw new ArgumentException("Reason is required.",nameof(request));
  return Execute(request.TenantId,request.BranchId,request.IdempotencyKey,()=>AppendCore(request.TenantId,request.BranchId,request.WarehouseId,request.ProductId,request.Quantity,StockMovementKind.Adjustment,request.AdjustmentId));
 }
 public IReadOnlyList<StockMovementDto> Consume(ConsumeRequest request)
 {
  Authorize(request.TenantId,request.BranchId);
  // Each order line with a recipe writes one Sale movement per ingredient. A recipe using 0.2 of
  // an ingredient, with a line quantity of 3, records -0.6. Lines without a recipe write nothing.
  return Execute<IReadOnlyList<StockMovementDto>>(request.TenantId,request.BranchId,request.IdempotencyKey,()=>{var result=new List<StockMovementDto>();foreach(var line in request.Lines){if(_recipes.TryGetValue(line.ProductId,out var recipe))foreach(var ingredient in recipe.Lines)result.Add(AppendCore(request.TenantId,request.BranchId,request.WarehouseId,ingredient.ProductId,-ingredient.Quantity*line.Quantity,StockMovementKind.Sale,request.OrderId));}return result;});
 }
 /// <summary>
 /// A purchase of +10 followed by a transfer out of -4 gives 6. A product with no movements returns
 /// 0.
 /// </summary>
 public decimal Balance(Guid tenantId,Guid branchId,Guid warehouseId,Guid productId){Authorize(tenantId,branchId);EnsureWarehouse(warehouseId,tenantId,branchId);return _movements.Where(x=>x.TenantId==tenantId&&x.BranchId==branchId&&x.WarehouseId==warehouseId&&x.ProductId==productId).Sum(x=>x.Quantity);}
 StockMovementDto AppendCore(Guid tenantId,Guid branchId,Guid warehouseId,Guid productId,decimal quantity,StockMovementKind kind,Guid referenceId)
 {EnsureWarehouse(warehouseId,tenantId,branchId);var movement=new StockMovementDto(IdGenerator.NewId(),tenantId,branchId,warehouseId,productId,quantity,kind,referenceId,_clock.UtcNow);_movements.Add(movement);return movement;}
 void EnsureWarehouse(Guid id,Guid tenantId,Guid branchId){if(!_warehouses.Any(x=>x.Id==id&&x.TenantId==tenantId&&x.BranchId==branchId))throw new KeyNotFoundException("Warehouse is not in the authorized scope.");}
 void Authorize(Guid tenantId,Guid branchId){if(!_authorization.CanAccess(tenantId,branchId))throw new UnauthorizedAccessException("Inventory scope is not authorized.");}
 /// <summary>
 /// When the action throws, nothing is stored, so the same key can be retried. The cached object is
 /// cast back to T.
 /// </summary>
 T Execute<T>(Guid tenantId,Guid branchId,IdempotencyKey key,Func<T> action,[CallerMemberName]string operation=""){if(string.IsNullOrWhiteSpace(key.Value))throw new ArgumentException("Idempotency key is required.",nameof(key));var scoped=$"{tenantId}:{branchId}:{operation}:{key.Value}";if(_idempotent.TryGetValue(scoped,out var previous))return(T)previous;var value=action();_idempotent[scoped]=value!;return value;}
 internal sealed class SystemClock:IClock{public DateTimeOffset UtcNow=>DateTimeOffset.UtcNow;}
}
