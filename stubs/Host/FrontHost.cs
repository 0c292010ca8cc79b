// Stand-in for iiko Front: a plain in-memory host that implements the plugin API (stubs/Resto.Front.Api) for the
// example and the tests. Orders, payments, external data, cooking and kitchen state live in memory; messages,
// popups, printed documents and log lines are written to the host's output and kept in Journal.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reflection;
using System.Security.Authentication;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;

namespace Resto.Front.Host
{
    public sealed class FrontHost : IOperationService, INotificationService, IPluginIntegrationService, ILog, IViewManager, IServiceProvider
    {
        private readonly object _lock = new object();
        private readonly string _configsDirectory;
        private readonly TextWriter _output;
        private readonly Device _device = new Device();
        private readonly Subject<EntityChangedEventArgs<IDeliveryOrder>> _deliveryOrderChanged = new Subject<EntityChangedEventArgs<IDeliveryOrder>>();
        private readonly Subject<(IOrder, IPointOfSale, IOperationService, IViewManager, INavigatingToPaymentScreenOperationContext)> _navigatingToPaymentScreen =
            new Subject<(IOrder, IPointOfSale, IOperationService, IViewManager, INavigatingToPaymentScreenOperationContext)>();
        private int _licenseModuleId;

        public FrontHost(string configsDirectory, TextWriter output)
        {
            _configsDirectory = configsDirectory;
            _output = output;
            PluginContext.Log = this;
            PluginContext.Operations = this;
            PluginContext.Notifications = this;
            PluginContext.Integration = this;
            PluginContext.Services = this;
        }

        public List<Product> Menu { get; } = new List<Product>();
        public List<PaymentType> PaymentTypes { get; } = new List<PaymentType>();
        public List<User> Users { get; } = new List<User>();
        public List<Order> Orders { get; } = new List<Order>();
        public List<KitchenOrder> KitchenOrders { get; } = new List<KitchenOrder>();
        public List<(string Caption, Action<(IViewManager vm, IReceiptPrinter printer)> Callback)> Buttons { get; } = new List<(string, Action<(IViewManager, IReceiptPrinter)>)>();
        public List<string> Journal { get; } = new List<string>();
        public Terminal Terminal { get; } = new Terminal { Name = "Касса 1" };
        public Terminal TerminalsGroup { get; } = new Terminal { Name = "Ixtano Chilonzor" };
        public Restaurant Restaurant { get; } = new Restaurant { Name = "Ixtano Chilonzor", DepartmentCode = "1001", CompanyName = "Ixtano" };

        public static FrontHost CreateExample(string configsDirectory, TextWriter output)
        {
            var host = new FrontHost(configsDirectory, output);
            var products = new (string Name, decimal Price)[] { ("Плов", 45000m), ("Самса", 12000m), ("Чай", 5000m), ("Доставка", 10000m), ("Сыр", 3000m), ("Компот", 8000m) };
            host.Menu.AddRange(products.Select((product, index) => new Product
            {
                Id = Guid.Parse($"11111111-0000-4000-8000-{index + 1:D12}"), Name = product.Name, Price = product.Price, TaxPercent = 12
            }));
            host.PaymentTypes.AddRange(new[]
            {
                new PaymentType { Name = "Наличные" }, new PaymentType { Name = "Click", SystemKey = "clickpay" },
                new PaymentType { Name = "PayMe", SystemKey = "paymepay" }, new PaymentType { Name = "Click КЦ" }, new PaymentType { Name = "PayMe КЦ" }
            });
            host.Users.Add(new User { Name = "Администратор", Pin = "1111", Permissions = { "EDIT_PLUGIN_SETTINGS" } });
            host.Users.Add(new User { Name = "Плагин Ixtano", Pin = "PIN_PLACEHOLDER" });
            return host;
        }

        #region Host actions

        public IFrontPlugin LoadPlugin(Type pluginType)
        {
            _licenseModuleId = pluginType.GetCustomAttribute<PluginLicenseModuleIdAttribute>()?.ModuleId ?? 0;
            return (IFrontPlugin)Activator.CreateInstance(pluginType);
        }

        public Order CreateOrder(bool delivery, string phone, IEnumerable<Product> products)
        {
            Order order = delivery ? new DeliveryOrder { Phone = phone } : new Order();
            order.Items = products.Select(product => new ProductItem { Product = product, ResultSum = product.Price }).ToList();
            lock (_lock)
            {
                order.Number = Orders.Count + 1;
                Orders.Add(order);
            }

            Changed(order);
            return order;
        }

        public void AddPayment(Order order, PaymentType type)
        {
            if (type.SystemKey != null)
            {
                Write($"Оплата '{type.Name}' недоступна: платёжная система '{type.SystemKey}' не зарегистрирована (нет лицензии на модуль {_licenseModuleId}).");
                return;
            }

            lock (_lock)
            {
                order.Payments = order.Payments.Concat(new[] { new PaymentItem { Type = type, Sum = order.ResultSum - order.Payments.Sum(item => item.Sum) } }).ToList();
            }

            Changed(order);
        }

        public void RemovePayment(Order order, PaymentType type)
        {
            lock (_lock)
            {
                order.Payments = order.Payments.Where(item => item.Type != type).ToList();
            }

            Changed(order);
        }

        public bool NavigateToPaymentScreen(Order order)
        {
            try
            {
                _navigatingToPaymentScreen.OnNext((order, _device, this, this, _device));
                Write($"Открыт экран оплаты заказа №{order.Number}.");
                return true;
            }
            catch (OperationCanceledException)
            {
                Write($"Переход на экран оплаты заказа №{order.Number} отменён плагином.");
                return false;
            }
        }

        public void PressButton(int index)
        {
            Buttons[index].Callback((this, _device));
        }

        public string ExternalData(Order order, string key)
        {
            lock (_lock)
            {
                return order.ExternalData.TryGetValue(key, out var value) ? value : null;
            }
        }

        private void Changed(IOrder order)
        {
            if (order is IDeliveryOrder deliveryOrder)
            {
                _deliveryOrderChanged.OnNext(new EntityChangedEventArgs<IDeliveryOrder>(deliveryOrder));
            }
        }

        private void Write(string line)
        {
            lock (Journal)
            {
                Journal.Add(line);
                _output.WriteLine(line);
            }
        }

        #endregion

        #region IOperationService

        public ITerminal GetHostTerminal() => Terminal;

        public ITerminalsGroup GetHostTerminalsGroup() => TerminalsGroup;

        public IRestaurant GetHostRestaurant() => Restaurant;

        public ICredentials AuthenticateByPin(string pin) =>
            new Credentials(Users.FirstOrDefault(user => user.Pin == pin) ?? throw new AuthenticationException("Неверный PIN-код."));

        /// <summary>
        /// This stub checks only the first user's rights and shows no popup when that user has the
        /// right; iiko Front asks at the terminal for a user who has it.
        /// </summary>
        public bool ShowCheckPermissionPopup(IViewManager viewManager, string permissionCode)
        {
            if (Users[0].Permissions.Contains(permissionCode))
            {
                return true;
            }

            viewManager.ShowErrorPopup($"У пользователя {Users[0].Name} нет права {permissionCode}.");
            return false;
        }

        public IEditSession CreateEditSession() => new EditSession();

        public ISubmittedEntities SubmitChanges(ICredentials credentials, IEditSession editSession)
        {
            if (!(credentials is Credentials))
            {
                throw new AuthenticationException("Изменения без авторизации.");
            }

            var changes = ((EditSession)editSession).Changes;
            lock (_lock)
            {
                changes.ForEach(change => change.Change((Order)GetOrderById(change.OrderId)));
            }

            changes.Select(change => change.OrderId).Distinct().ToList().ForEach(id => Changed(GetOrderById(id)));
            return _device;
        }

        /// <summary>
        /// In these three messages the stub ignores timeout and only writes the text to the journal
        /// and output; iiko Front shows the message on screen for that time.
        /// </summary>
        public void AddErrorMessage(string message, string sender, TimeSpan? timeout) => Write($"[ОШИБКА] {sender}: {message}");

        public void AddNotificationMessage(string message, string sender, TimeSpan? timeout) => Write($"[УВЕДОМЛЕНИЕ] {sender}: {message}");

        public void AddWarningMessage(string message, string sender, TimeSpan? timeout) => Write($"[ПРЕДУПРЕЖДЕНИЕ] {sender}: {message}");

        /// <summary>
        /// This stub never returns null; iiko Front returns null when the point of sale has no
        /// document printer.
        /// </summary>
        public IPrinterRef TryGetDocumentPrinter(IPointOfSale pointOfSale) => _device;

        public void Print(IPrinterRef printer, Document document) =>
            Write("[ПЕЧАТЬ]" + string.Concat(document.Markup.DescendantsAndSelf().Where(element => !element.HasElements)
                .Select(element => Environment.NewLine + (element.Name == "qrcode" ? "QR-код: " : "") + element.Value)));

        public IOrder GetOrderById(Guid orderId)
        {
            lock (_lock)
            {
                return Orders.FirstOrDefault(order => order.Id == orderId) ?? throw new EntityNotFoundException($"Заказ {orderId} не найден.");
            }
        }

        public IProduct GetProductById(Guid productId) =>
            Menu.FirstOrDefault(product => product.Id == productId) ?? throw new EntityNotFoundException($"Продукт {productId} не найден.");

        public IEnumerable<IPaymentType> GetPaymentTypes() => PaymentTypes;

        public string GetPaymentSystemKey(IPaymentType paymentType) => ((PaymentType)paymentType).SystemKey;

        /// <summary>
        /// This stub always throws LicenseRestrictionException, so the processor is never
        /// registered or called; iiko Front registers it when the plugin's license module allows
        /// it.
        /// </summary>
        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool canProcessPaymentsFromOtherPlugins) =>
            throw new LicenseRestrictionException($"Нет лицензии на модуль {_licenseModuleId}: платёжная система '{paymentProcessor.PaymentSystemKey}' не зарегистрирована.");

        public string TryGetOrderExternalDataByKey(IOrder order, string key) => ExternalData((Order)GetOrderById(order.Id), key);

        /// <summary>
        /// This stub always throws and never runs editAction, as if no order were open; iiko Front
        /// runs it on the order open in the editor.
        /// </summary>
        public void TryEditCurrentOrder(Action<(IOrder order, IOperationService os, IViewManager vm)> editAction) =>
            throw new NotSupportedException("На терминале нет заказа, открытого в редакторе.");

        public void PrintOrderItems(ICredentials credentials, IOrder order, IEnumerable<IOrderCookingItem> items)
        {
            lock (_lock)
            {
                var kitchenItems = items.Cast<CookingItem>().Select(item =>
                {
                    item.Status = OrderItemStatus.PrintedNotCooking;
                    item.PrintTime = DateTime.Now;
                    return new KitchenItem { Name = item.Name, Modifiers = ((item as ProductItem)?.AssignedModifiers ?? new List<IOrderModifierItem>())
                        .Select(modifier => new KitchenItem { Name = modifier.Product.Name, Deleted = modifier.Deleted }).ToList() };
                }).ToList();
                KitchenOrders.Add(new KitchenOrder { BaseOrderId = order.Id, Items = kitchenItems });
            }

            Write($"Заказ №{order.Number}: сервисная печать, блюда отправлены на кухню.");
            Changed(GetOrderById(order.Id));
        }

        public void StartProductsCooking(ICredentials credentials, IOrder order, IEnumerable<IOrderCookingItem> items)
        {
            lock (_lock)
            {
                items.Cast<CookingItem>().ToList().ForEach(item =>
                {
                    item.Status = OrderItemStatus.CookingStarted;
                    item.CookingStartTime = DateTime.Now;
                });
            }

            Write($"Заказ №{order.Number}: начато приготовление.");
            Changed(GetOrderById(order.Id));
        }

        public IEnumerable<IKitchenOrder> GetKitchenOrders()
        {
            lock (_lock)
            {
                return KitchenOrders.ToList();
            }
        }

        public void ChangeKitchenOrderItemsProcessingStatus(IKitchenOrder kitchenOrder, IEnumerable<IKitchenOrderCookingItem> items, IEnumerable<IKitchenOrderModifierItem> modifiers, KitchenOrderItemProcessingStatus status)
        {
            lock (_lock)
            {
                items.Cast<KitchenCookingItem>().Concat(modifiers.Cast<KitchenCookingItem>()).ToList().ForEach(item => item.ProcessingStatus = status);
            }

            Write($"Кухонный экран: позиции заказа {kitchenOrder.BaseOrderId} переведены в статус {status}.");
        }

        #endregion

        #region INotificationService, IPluginIntegrationService, ILog, IViewManager, IServiceProvider

        public IObservable<(IOrder order, IPointOfSale pos, IOperationService os, IViewManager vm, INavigatingToPaymentScreenOperationContext context)> NavigatingToPaymentScreen => _navigatingToPaymentScreen;

        public IObservable<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChanged => _deliveryOrderChanged;

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback)
        {
            var button = (caption, callback);
            Buttons.Add(button);
            return Disposable.Create(() => Buttons.Remove(button));
        }

        public string GetConfigsDirectoryPath() => _configsDirectory;

        public void Info(string message) => Write("[ЛОГ INFO] " + message);

        public void Warn(string message) => Write("[ЛОГ WARN] " + message);

        public void Error(string message) => Write("[ЛОГ ERROR] " + message);

        public void Error(string message, Exception exception) => Write($"[ЛОГ ERROR] {message}{Environment.NewLine}{exception}");

        public void ShowOkPopup(string title, string message) => Write($"[ОКНО] {title}: {message}");

        public void ShowErrorPopup(string message) => Write($"[ОКНО ОШИБКИ] {message}");

        public object GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;

        #endregion
    }
}
