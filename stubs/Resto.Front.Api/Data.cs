// Stand-in for iiko Front's plugin API (Resto.Front.Api): the data types, called members only.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Editors.Stubs;

namespace Resto.Front.Api.Data.Common
{
    public sealed class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(T entity) => Entity = entity;
        public T Entity { get; }
    }
}

namespace Resto.Front.Api.Data.Assortment
{
    public interface IProduct
    {
        Guid Id { get; }
        string Name { get; }
        decimal Price { get; }
        decimal? TaxPercent { get; }
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public interface IPaymentType
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IPaymentItem
    {
        Guid Id { get; }
        IPaymentType Type { get; }
        decimal Sum { get; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderItemStatus
    {
        Added,
        PrintedNotCooking,
        CookingStarted,
        CookingCompleted,
        Served
    }

    public interface IOrder : IOrderStub
    {
        int Number { get; }
        decimal ResultSum { get; }
        IReadOnlyList<IOrderRootItem> Items { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
    }

    public interface IDeliveryOrder : IOrder, IDeliveryOrderStub
    {
        string Phone { get; }
    }

    public interface IOrderItem
    {
        bool Deleted { get; }
    }

    public interface IOrderRootItem : IOrderItem
    {
    }

    public interface IOrderCookingItem : IOrderItem
    {
        OrderItemStatus Status { get; }
        DateTime? PrintTime { get; }
        DateTime? CookingStartTime { get; }
    }

    public interface IOrderModifierItem : IOrderItem
    {
        IProduct Product { get; }
        decimal Amount { get; }
        decimal ResultSum { get; }
    }

    public interface IOrderProductItem : IOrderRootItem, IOrderCookingItem
    {
        IProduct Product { get; }
        decimal Amount { get; }
        decimal ResultSum { get; }
        IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
    }

    public interface IOrderCompoundItemComponent
    {
        IProduct Product { get; }
        decimal Price { get; }
        decimal ResultSum { get; }
        IReadOnlyList<IOrderModifierItem> Modifiers { get; }
    }

    public interface IOrderCompoundItem : IOrderRootItem, IOrderCookingItem
    {
        decimal Amount { get; }
        IOrderCompoundItemComponent PrimaryComponent { get; }
        IOrderCompoundItemComponent SecondaryComponent { get; }
        IReadOnlyList<IOrderModifierItem> CommonModifiers { get; }
    }

    public interface IOrderServiceItem : IOrderRootItem
    {
        IProduct Service { get; }
        decimal ResultSum { get; }
    }
}

namespace Resto.Front.Api.Data.Kitchen
{
    public enum KitchenOrderItemProcessingStatus
    {
        Idle,
        Processing1,
        Processing2,
        Processing3,
        Processing4,
        ProcessingComplete,
        Served
    }

    public interface IKitchenOrder
    {
        Guid BaseOrderId { get; }
        IReadOnlyList<IKitchenOrderCookingItem> Items { get; }
    }

    public interface IKitchenOrderCookingItem
    {
        bool Deleted { get; }
        KitchenOrderItemProcessingStatus ProcessingStatus { get; }
    }

    public interface IKitchenOrderModifierItem
    {
        bool IsSeparate { get; }
        bool Deleted { get; }
        KitchenOrderItemProcessingStatus ProcessingStatus { get; }
    }

    public interface IKitchenOrderProductItem : IKitchenOrderCookingItem
    {
        IReadOnlyList<IKitchenOrderModifierItem> Modifiers { get; }
    }

    public interface IKitchenOrderCompoundItemComponent
    {
        IReadOnlyList<IKitchenOrderModifierItem> Modifiers { get; }
    }

    public interface IKitchenOrderCompoundItem : IKitchenOrderCookingItem
    {
        IReadOnlyList<IKitchenOrderModifierItem> CommonModifiers { get; }
        IKitchenOrderCompoundItemComponent PrimaryComponent { get; }
        IKitchenOrderCompoundItemComponent SecondaryComponent { get; }
    }
}

namespace Resto.Front.Api.Data.Print
{
    public interface IPrinterRef
    {
    }

    public sealed class Document
    {
        public XElement Markup { get; set; }
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface ITerminal
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface ITerminalsGroup
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IRestaurant
    {
        string Name { get; }
        string DepartmentCode { get; }
        string CompanyName { get; }
        Guid DepartmentId { get; }
    }

    public interface IPointOfSale
    {
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials
    {
    }

    public interface IUser
    {
    }
}
