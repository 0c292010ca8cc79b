// Stand-in for iiko Front's plugin API (Resto.Front.Api), which no package registry serves.
// It holds only the members that the plugin calls; stubs/Host implements them as a plain in-memory iiko Front.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;

[assembly: InternalsVisibleTo("Host")]

namespace Resto.Front.Api
{
    public static class PluginContext
    {
        public static ILog Log { get; internal set; }
        public static IOperationService Operations { get; internal set; }
        public static INotificationService Notifications { get; internal set; }
        public static IPluginIntegrationService Integration { get; internal set; }
        public static IServiceProvider Services { get; internal set; }
    }

    public interface IFrontPlugin : IDisposable
    {
    }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    public interface IOperationService
    {
        ITerminal GetHostTerminal();
        ITerminalsGroup GetHostTerminalsGroup();
        IRestaurant GetHostRestaurant();
        ICredentials AuthenticateByPin(string pin);
        bool ShowCheckPermissionPopup(IViewManager viewManager, string permissionCode);
        IEditSession CreateEditSession();
        ISubmittedEntities SubmitChanges(ICredentials credentials, IEditSession editSession);
        void AddErrorMessage(string message, string sender, TimeSpan? timeout);
        void AddNotificationMessage(string message, string sender, TimeSpan? timeout);
        void AddWarningMessage(string message, string sender, TimeSpan? timeout);
        IPrinterRef TryGetDocumentPrinter(IPointOfSale pointOfSale);
        void Print(IPrinterRef printer, Document document);
        IOrder GetOrderById(Guid orderId);
        IProduct GetProductById(Guid productId);
        IEnumerable<IPaymentType> GetPaymentTypes();
        string GetPaymentSystemKey(IPaymentType paymentType);
        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool canProcessPaymentsFromOtherPlugins);
        string TryGetOrderExternalDataByKey(IOrder order, string key);
        void TryEditCurrentOrder(Action<(IOrder order, IOperationService os, IViewManager vm)> editAction);
        void PrintOrderItems(ICredentials credentials, IOrder order, IEnumerable<IOrderCookingItem> items);
        void StartProductsCooking(ICredentials credentials, IOrder order, IEnumerable<IOrderCookingItem> items);
        IEnumerable<IKitchenOrder> GetKitchenOrders();
        void ChangeKitchenOrderItemsProcessingStatus(IKitchenOrder kitchenOrder, IEnumerable<IKitchenOrderCookingItem> items, IEnumerable<IKitchenOrderModifierItem> modifiers, KitchenOrderItemProcessingStatus status);
    }

    public interface INotificationService
    {
        IObservable<(IOrder order, IPointOfSale pos, IOperationService os, IViewManager vm, INavigatingToPaymentScreenOperationContext context)> NavigatingToPaymentScreen { get; }
        IObservable<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChanged { get; }
    }

    public interface IPluginIntegrationService
    {
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback);
        string GetConfigsDirectoryPath();
    }

    public interface IPaymentProcessor
    {
        string PaymentSystemKey { get; }
        string PaymentSystemName { get; }
    }

    public interface IPaymentDataContext
    {
        string GetCustomData();
        void SetCustomData(string data);
    }

    public interface IReceiptPrinter
    {
    }
}

namespace Resto.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) => ModuleId = moduleId;
        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.Extensions
{
    using System.IO;
    using System.Xml.Serialization;

    public static class PaymentDataContextExtensions
    {
        public static T GetCustomData<T>(this IPaymentDataContext context)
        {
            var data = context.GetCustomData();
            return string.IsNullOrEmpty(data) ? default : (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(data));
        }

        public static void SetCustomData<T>(this IPaymentDataContext context, T data)
        {
            var writer = new StringWriter();
            new XmlSerializer(typeof(T)).Serialize(writer, data);
            context.SetCustomData(writer.ToString());
        }
    }
}

namespace Resto.Front.Api.Editors
{
    using Resto.Front.Api.Editors.Stubs;

    public interface IEditSession
    {
        void ChangeDeliveryProblemComment(string comment, IDeliveryOrderStub order);
        void ChangeDeliveryProblemStatus(bool hasProblem, IDeliveryOrderStub order);
        void DeletePaymentItem(IPaymentItem paymentItem, IOrderStub order);
        void AddOrderExternalData(string key, string value, bool isPublic, IOrderStub order);
    }

    public interface ISubmittedEntities
    {
    }
}

namespace Resto.Front.Api.Editors.Stubs
{
    public interface IOrderStub
    {
        Guid Id { get; }
    }

    public interface IDeliveryOrderStub : IOrderStub
    {
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class LicenseRestrictionException : Exception
    {
        public LicenseRestrictionException(string message) : base(message) { }
    }

    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message) : base(message) { }
    }

    public class PaymentActionCancelledException : Exception
    {
    }

    public class EntityAlreadyInUseException : Exception
    {
    }

    public class EntityNotFoundException : Exception
    {
        public EntityNotFoundException(string message) : base(message) { }
    }
}

namespace Resto.Front.Api.OperationContexts
{
    public interface INavigatingToPaymentScreenOperationContext
    {
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        void ShowOkPopup(string title, string message);
        void ShowErrorPopup(string message);
    }
}
