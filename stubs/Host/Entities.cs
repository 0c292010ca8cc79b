// Stand-in for iiko Front: the in-memory host's entities, implementing the plugin API's data types.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.OperationContexts;

namespace Resto.Front.Host
{
    public sealed class Product : IProduct
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public decimal Price { get; set; }
        public decimal? TaxPercent { get; set; }
    }

    public sealed class PaymentType : IPaymentType
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public string SystemKey { get; set; }
    }

    public sealed class PaymentItem : IPaymentItem
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public IPaymentType Type { get; set; }
        public decimal Sum { get; set; }
    }

    public sealed class ModifierItem : IOrderModifierItem
    {
        public bool Deleted { get; set; }
        public IProduct Product { get; set; }
        public decimal Amount { get; set; } = 1;
        public decimal ResultSum { get; set; }
    }

    public abstract class CookingItem : IOrderRootItem, IOrderCookingItem
    {
        public bool Deleted { get; set; }
        public OrderItemStatus Status { get; set; }
        public DateTime? PrintTime { get; set; }
        public DateTime? CookingStartTime { get; set; }
        public abstract string Name { get; }
        public abstract decimal Total { get; }

        protected static decimal Sum(IEnumerable<IOrderModifierItem> modifiers) => modifiers?.Where(item => !item.Deleted).Sum(item => item.ResultSum) ?? 0;
    }

    public sealed class ProductItem : CookingItem, IOrderProductItem
    {
        public IProduct Product { get; set; }
        public decimal Amount { get; set; } = 1;
        public decimal ResultSum { get; set; }
        public IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; set; } = new List<IOrderModifierItem>();
        public override string Name => Product.Name;
        public override decimal Total => ResultSum + Sum(AssignedModifiers);
    }

    public sealed class CompoundComponent : IOrderCompoundItemComponent
    {
        public IProduct Product { get; set; }
        public decimal Price { get; set; }
        public decimal ResultSum { get; set; }
        public IReadOnlyList<IOrderModifierItem> Modifiers { get; set; } = new List<IOrderModifierItem>();
    }

    public sealed class CompoundItem : CookingItem, IOrderCompoundItem
    {
        public decimal Amount { get; set; } = 1;
        public IOrderCompoundItemComponent PrimaryComponent { get; set; }
        public IOrderCompoundItemComponent SecondaryComponent { get; set; }
        public IReadOnlyList<IOrderModifierItem> CommonModifiers { get; set; } = new List<IOrderModifierItem>();
        public override string Name => PrimaryComponent?.Product.Name + (SecondaryComponent == null ? "" : " / " + SecondaryComponent.Product.Name);

        public override decimal Total => new[] { PrimaryComponent, SecondaryComponent }.Where(item => item != null)
            .Sum(item => item.ResultSum + Sum(item.Modifiers)) + Sum(CommonModifiers);
    }

    public sealed class ServiceItem : IOrderServiceItem
    {
        public bool Deleted { get; set; }
        public IProduct Service { get; set; }
        public decimal ResultSum { get; set; }
    }

    public class Order : IOrder
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public int Number { get; set; }
        public IReadOnlyList<IOrderRootItem> Items { get; set; } = new List<IOrderRootItem>();
        public IReadOnlyList<IPaymentItem> Payments { get; set; } = new List<IPaymentItem>();
        public Dictionary<string, string> ExternalData { get; } = new Dictionary<string, string>();

        public decimal ResultSum => Items.Where(item => !item.Deleted)
            .Sum(item => item is CookingItem cookingItem ? cookingItem.Total : (item as IOrderServiceItem)?.ResultSum ?? 0);
    }

    public sealed class DeliveryOrder : Order, IDeliveryOrder
    {
        public string Phone { get; set; }
        public bool HasProblem { get; set; }
        public string ProblemComment { get; set; }
    }

    public sealed class KitchenOrder : IKitchenOrder
    {
        public Guid BaseOrderId { get; set; }
        public IReadOnlyList<IKitchenOrderCookingItem> Items { get; set; } = new List<IKitchenOrderCookingItem>();
    }

    public abstract class KitchenCookingItem : IKitchenOrderCookingItem
    {
        public bool Deleted { get; set; }
        public KitchenOrderItemProcessingStatus ProcessingStatus { get; set; }
    }

    public sealed class KitchenItem : KitchenCookingItem, IKitchenOrderProductItem, IKitchenOrderModifierItem
    {
        public string Name { get; set; }
        public bool IsSeparate { get; set; }
        public IReadOnlyList<IKitchenOrderModifierItem> Modifiers { get; set; } = new List<IKitchenOrderModifierItem>();
    }

    public sealed class KitchenCompoundItem : KitchenCookingItem, IKitchenOrderCompoundItem
    {
        public IReadOnlyList<IKitchenOrderModifierItem> CommonModifiers { get; set; }
        public IKitchenOrderCompoundItemComponent PrimaryComponent { get; set; }
        public IKitchenOrderCompoundItemComponent SecondaryComponent { get; set; }
    }

    public sealed class KitchenComponent : IKitchenOrderCompoundItemComponent
    {
        public IReadOnlyList<IKitchenOrderModifierItem> Modifiers { get; set; }
    }

    public sealed class User : IUser
    {
        public string Name { get; set; }
        public string Pin { get; set; }
        public List<string> Permissions { get; set; } = new List<string>();
    }

    public sealed class Credentials : ICredentials
    {
        public Credentials(User user) => User = user;
        public User User { get; }
    }

    public sealed class Terminal : ITerminal, ITerminalsGroup
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
    }

    public sealed class Restaurant : IRestaurant
    {
        public string Name { get; set; }
        public string DepartmentCode { get; set; }
        public string CompanyName { get; set; }
        public Guid DepartmentId { get; set; } = Guid.NewGuid();
    }

    internal sealed class Device : IPointOfSale, IReceiptPrinter, IPrinterRef, INavigatingToPaymentScreenOperationContext, ISubmittedEntities
    {
    }

    internal sealed class EditSession : IEditSession
    {
        public List<(Guid OrderId, Action<Order> Change)> Changes { get; } = new List<(Guid, Action<Order>)>();

        public void ChangeDeliveryProblemComment(string comment, Resto.Front.Api.Editors.Stubs.IDeliveryOrderStub order) =>
            Changes.Add((order.Id, item => ((DeliveryOrder)item).ProblemComment = comment));

        public void ChangeDeliveryProblemStatus(bool hasProblem, Resto.Front.Api.Editors.Stubs.IDeliveryOrderStub order) =>
            Changes.Add((order.Id, item => ((DeliveryOrder)item).HasProblem = hasProblem));

        public void DeletePaymentItem(IPaymentItem paymentItem, Resto.Front.Api.Editors.Stubs.IOrderStub order) =>
            Changes.Add((order.Id, item => item.Payments = item.Payments.Where(payment => payment.Id != paymentItem.Id).ToList()));

        /// <summary>
        /// This stub ignores isPublic and stores every entry the same way, while iiko Front records
        /// whether the external data is public.
        /// </summary>
        public void AddOrderExternalData(string key, string value, bool isPublic, Resto.Front.Api.Editors.Stubs.IOrderStub order) =>
            Changes.Add((order.Id, item => item.ExternalData[key] = value));
    }
}
