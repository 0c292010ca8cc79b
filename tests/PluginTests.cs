using System;
using System.Linq;
using Clients.PayMe.Enums;
using Newtonsoft.Json.Linq;
using Plugin.Ixtano.App.Extensions.Click;
using Plugin.Ixtano.App.Extensions.Order;
using Plugin.Ixtano.App.Extensions.PayMe;
using Plugin.Ixtano.App.Helpers.Config;
using Plugin.Ixtano.App.Models;
using Plugin.Ixtano.App.Processors.Click;
using Plugin.Ixtano.App.Processors.PayMe;
using Plugin.Ixtano.App.Wpf.Base;
using Plugin.Ixtano.App.Wpf.Enums;
using Plugin.Ixtano.App.Wpf.Models.Configs;
using Plugin.Ixtano.App.Wpf.ViewModels.Configs;
using Resto.Front.Api;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Host;
using Servers;
using Xunit;
using static Plugin.Tests.PluginFixture;

namespace Plugin.Tests
{
    [Collection("plugin")]
    public class PluginTests
    {
        private readonly PluginFixture _fixture;

        public PluginTests(PluginFixture fixture) => _fixture = fixture;

        private FrontHost Host => _fixture.Host;

        /// <summary>
        /// Single throws unless exactly one host payment type has this name.
        /// </summary>
        private PaymentType Type(string name) => Host.PaymentTypes.Single(type => type.Name == name);

        /// <summary>
        /// A phone gives a delivery order, "-" gives a delivery order with no phone, and null gives
        /// a hall order; product numbers are 1-based menu positions.
        /// </summary>
        private Order Order(string phone, params int[] products) =>
            Host.CreateOrder(phone != null, phone == "-" ? null : phone, products.Select(number => Host.Menu[number - 1]));

        /// <summary>
        /// The external data is JSON stored under the payment type's id; until it exists or has a
        /// Data object, the lambda gives null and WaitFor keeps polling.
        /// </summary>
        private JToken PaidData(Order order, PaymentType type) =>
            WaitFor(() => Host.ExternalData(order, type.Id.ToString()) is string json ? JObject.Parse(json)["Data"] : null);

        /// <summary>
        /// SMS lines read "SMS to phone: link", so splitting once at the first ": " leaves the
        /// whole link; the line is found by the payment id it is expected to contain.
        /// </summary>
        private string SmsLink(Guid transactionId) =>
            WaitFor(() => _fixture.Servers.SmsLines.FirstOrDefault(line => line.Contains(transactionId.ToString()))).Split(new[] { ": " }, 2, StringSplitOptions.None)[1];

        /// <summary>
        /// Waits until any kitchen item of this order reaches Processing1, then requires every
        /// order item to be CookingStarted; Cast throws if an item is not a CookingItem.
        /// </summary>
        private void AssertCooked(Order order)
        {
            WaitFor(() => Host.KitchenOrders.Where(kitchen => kitchen.BaseOrderId == order.Id).SelectMany(kitchen => kitchen.Items)
                .Any(item => item.ProcessingStatus == KitchenOrderItemProcessingStatus.Processing1));
            Assert.All(order.Items.Cast<CookingItem>(), item => Assert.Equal(OrderItemStatus.CookingStarted, item.Status));
        }

        [Fact]
        public void Plugin_stops_on_dispose_and_starts_with_call_centre_processors_buttons_and_start_info_behind_the_licence()
        {
            // Dispose must remove every button and log the stop line, and clearing the journal
            // then makes the Logged checks below see only what the new load writes.
            _fixture.Plugin.Dispose();
            Assert.Empty(Host.Buttons);
            Assert.True(_fixture.Logged("Plugin stopped."));
            lock (Host.Journal)
            {
                Host.Journal.Clear();
            }

            // Stored on the fixture so later tests and the fixture's Dispose act on the new
            // instance.
            _fixture.Plugin = Host.LoadPlugin(typeof(EntryPoint));

            Assert.Equal(new[] { "Ixtano: настройки Ixtano", "Ixtano: настройки Click", "Ixtano: настройки PayMe" }, Host.Buttons.Select(button => button.Caption));
            // The in-hall Click processor and PayMe payment system are expected to stay
            // unregistered, the latter with a licence message, while both call-centre processors
            // register.
            Assert.True(_fixture.Logged("[ЛОГ ERROR] \"ClickPaymentProcessor\" was not registered."));
            Assert.True(_fixture.Logged("Нет лицензии на модуль 21016318: платёжная система 'paymepay' не зарегистрирована."));
            Assert.True(_fixture.Logged("[ЛОГ INFO] \"ClickCallCenterPaymentProcessor\" was registered."));
            Assert.True(_fixture.Logged("[ЛОГ INFO] \"PayMeCallCenterPaymentProcessor\" was registered."));
            Assert.True(_fixture.Logged("[ЛОГ WARN] Start project:\"iiko-ixtano\", version:\"0.5.66\", env:\"dev\""));
        }

        [Fact]
        public void Click_call_centre_payment_is_invoiced_guarded_paid_fiscalized_cooked_and_reversed_when_deleted()
        {
            var order = Order("998901234567", 1, 2);
            var type = Type("Click КЦ");
            Host.AddPayment(order, type);
            var link = SmsLink(order.Payments[0].Id);

            // While the Click payment is unpaid, moving to the payment screen is refused with an
            // error window; after payment the same call succeeds.
            Assert.False(Host.NavigateToPaymentScreen(order));
            Assert.True(_fixture.Logged("[ОКНО ОШИБКИ] В заказе присутствуют не оплаченный платеж 'Click КЦ'."));

            ClientsTests.Open(link);
            var paymentId = (string)PaidData(order, type)["PaymentId"];
            Assert.Equal("998901234567", (string)PaidData(order, type)["Phone"]);
            // The fiscal submission is matched by the payment id the plugin recorded and must hold
            // only the order's two products.
            var fiscal = WaitFor(() => _fixture.Servers.Click.FiscalSubmissions.FirstOrDefault(item => item.PaymentId.ToString() == paymentId));
            Assert.Equal(new[] { "Плов", "Самса" }, fiscal.Items.Select(item => (string)item["Name"]));
            Assert.Equal(5700000, fiscal.ReceivedEcash);
            AssertCooked(order);
            Assert.True(Host.NavigateToPaymentScreen(order));

            Host.RemovePayment(order, type);
            WaitFor(() => _fixture.Servers.Click.Payments.Single(payment => payment.PaymentId.ToString() == paymentId).Status == ClickServer.Reversed);
        }

        [Fact]
        public void PayMe_call_centre_payment_is_sent_guarded_paid_cooked_and_cancelled_when_deleted()
        {
            var order = Order("998935556677", 3);
            var type = Type("PayMe КЦ");
            Host.AddPayment(order, type);
            // The receipt is found by the order id in its account, then the SMS line by the
            // receipt id.
            var receipt = WaitFor(() => _fixture.Servers.PayMe.Receipts.FirstOrDefault(item => (string)item.Account["order_id"] == order.Id.ToString()));
            var link = WaitFor(() => _fixture.Servers.SmsLines.FirstOrDefault(line => line.Contains(receipt.Id)));
            Assert.StartsWith("SMS to 998935556677: ", link);

            Assert.False(Host.NavigateToPaymentScreen(order));
            Assert.True(_fixture.Logged("[ОКНО ОШИБКИ] В заказе присутствуют не оплаченный платеж 'PayMe КЦ'."));

            ClientsTests.Open(link.Split(new[] { ": " }, 2, StringSplitOptions.None)[1]);
            Assert.Equal(receipt.Id, (string)PaidData(order, type)["ReceiptId"]);
            AssertCooked(order);

            Host.RemovePayment(order, type);
            WaitFor(() => receipt.State == (int)ReceiptState.Cancel);
        }

        [Fact]
        public void Call_centre_payments_without_phone_with_a_fiscal_error_or_in_the_hall_are_refused()
        {
            // The no-phone order gets a problem comment and no payment, and removing that payment
            // afterwards must not log a NullReferenceException.
            var noPhone = (DeliveryOrder)Order("-", 1);
            Host.AddPayment(noPhone, Type("PayMe КЦ"));
            Assert.Equal("Отсутствует номер телефона, не возможно создать платеж.", WaitFor(() => noPhone.HasProblem ? noPhone.ProblemComment : null));
            Host.RemovePayment(noPhone, Type("PayMe КЦ"));
            Assert.False(_fixture.Logged("NullReferenceException"));

            // Product 6 has no IKPU, so the Click payment is refused; the problem comment is the
            // guest-facing prefix joined directly to the fiscal message.
            var compote = (DeliveryOrder)Order("998901112233", 6);
            Host.AddPayment(compote, Type("Click КЦ"));
            Assert.Equal("Предложите гостю другой способ оплаты.Не удалось найти ИКПУ по товару Компот.", WaitFor(() => compote.HasProblem ? compote.ProblemComment : null));

            var hall = Order(null, 1);
            Host.AddPayment(hall, Type("Click КЦ"));
            Assert.False(Host.NavigateToPaymentScreen(hall));
            Assert.True(_fixture.Logged("[ОКНО ОШИБКИ] Тип оплаты Click КЦ не предназначен для использования в зале."));
        }

        [Fact]
        public void In_hall_processors_refuse_a_fiscal_error_and_delivery_orders()
        {
            var compote = Order(null, 6);
            // On a hall order the same fiscal error cancels CollectData, and the window shows both
            // messages separated by a blank line.
            Assert.Throws<PaymentActionCancelledException>(() => new ClickPaymentProcessor().CollectData(compote.Id, Type("Click").Id, null, null, Host, null));
            Assert.True(_fixture.Logged("[ОКНО] Ошибка фискализации: Предложите гостю другой способ оплаты.\n\nНе удалось найти ИКПУ по товару Компот."));

            var delivery = Order("998901112233", 1);
            var processor = new PayMePaymentProcessor();
            // The in-hall PayMe processor refuses a delivery order both when collecting data and
            // when a payment is added, and in the second case the payment must be gone from the
            // order afterwards.
            Assert.Throws<PaymentActionFailedException>(() => processor.CollectData(delivery.Id, Type("PayMe").Id, null, null, Host, null));
            var item = new PaymentItem { Type = Type("PayMe"), Sum = delivery.ResultSum };
            delivery.Payments = new[] { item };
            Assert.Throws<PaymentActionFailedException>(() => processor.OnPaymentAdded(delivery, item, null, Host, null, Host, null));
            Assert.Empty(delivery.Payments);
        }

        [Fact]
        public void In_hall_refunds_reverse_the_recorded_payment_and_fail_when_the_service_refuses()
        {
            var order = Order(null, 3);
            var click = Type("Click");
            var payment = _fixture.Servers.Click.Pay(Guid.NewGuid().ToString(), order.ResultSum);
            order.TrySetExternalData(click.Id.ToString(), new ClickPaymentCustomData { PaymentId = payment.PaymentId.ToString() }, Host);

            new ClickPaymentProcessor().ReturnPayment(order.ResultSum, order.Id, click.Id, Guid.NewGuid(), null, null, null, Host, null);
            Assert.Equal(ClickServer.Reversed, payment.Status);
            // A second refund of the already reversed payment is expected to throw.
            Assert.Throws<PaymentActionFailedException>(() => new ClickPaymentProcessor().ReturnPayment(order.ResultSum, order.Id, click.Id, Guid.NewGuid(), null, null, null, Host, null));

            var payMe = Type("PayMe");
            var receiptId = Ixtano.PluginContext.ReceiptClient.CreateReceipt(order.Id.ToString(), order.ResultSum, order.ToDetail(ReceiptType.Prepayment)).Data.Result.Receipt.Id;
            _fixture.Servers.PayMe.Pay(receiptId);
            order.TrySetExternalData(payMe.Id.ToString(), new PayMePaymentCustomData { ReceiptId = receiptId }, Host);

            new PayMePaymentProcessor().ReturnPayment(order.ResultSum, order.Id, payMe.Id, Guid.NewGuid(), null, null, null, Host, null);
            Assert.Equal((int)ReceiptState.Cancel, _fixture.Servers.PayMe.Receipts.Single(receipt => receipt.Id == receiptId).State);
            order.TrySetExternalData(payMe.Id.ToString(), new PayMePaymentCustomData { ReceiptId = "unknown-receipt" }, Host);
            Assert.Throws<PaymentActionFailedException>(() => new PayMePaymentProcessor().ReturnPayment(order.ResultSum, order.Id, payMe.Id, Guid.NewGuid(), null, null, null, Host, null));
        }

        [Fact]
        public void In_hall_payments_ask_the_guest_for_the_payment_sum_not_the_order_total()
        {
            var order = Order(null, 1, 2);
            // Keeps the custom data passed to Pay in memory; here it carries the guest's phone.
            var context = new PaymentDataContext();
            var click = new PaymentItem { Type = Type("Click"), Sum = 20000 };
            context.SetCustomData(new PaymentCustomData<ClickPaymentCustomData> { Data = new ClickPaymentCustomData { Phone = "998907770011" } });
            // Pay is expected to throw, so the check is on what it sent: the link for this payment
            // carries amount=20000, the payment's sum, not the total of products 1 and 2.
            Assert.ThrowsAny<Exception>(() => new ClickPaymentProcessor().Pay(click.Sum, order, click, Guid.NewGuid(), null, null, Host, null, Host, context));
            Assert.Contains("&amount=20000&", SmsLink(click.Id));

            var payMe = new PaymentItem { Type = Type("PayMe"), Sum = 30000 };
            context.SetCustomData(new PaymentCustomData<PayMePaymentCustomData> { Data = new PayMePaymentCustomData { Phone = "998907770011" } });
            Assert.ThrowsAny<Exception>(() => new PayMePaymentProcessor().Pay(payMe.Sum, order, payMe, Guid.NewGuid(), null, null, Host, null, Host, context));
            // The PayMe receipt carries the payment's 30000 in tiyin: 30000 × 100 = 3000000.
            Assert.Equal(3000000, _fixture.Servers.PayMe.Receipts.Single(receipt => (string)receipt.Account["order_id"] == order.Id.ToString()).Amount);
        }

        [Fact]
        public void Payment_checks_find_a_payment_of_yesterday_and_report_paid_only_once_it_is_recorded_on_the_delivery_order()
        {
            var order = Order("998935556677", 3);
            var payMeType = Type("PayMe КЦ");
            var payMe = new PaymentItem { Type = payMeType, Sum = order.ResultSum };
            var receiptId = Ixtano.PluginContext.ReceiptClient.CreateReceipt(order.Id.ToString(), order.ResultSum, order.ToDetail(ReceiptType.Prepayment)).Data.Result.Receipt.Id;
            _fixture.Servers.PayMe.Pay(receiptId);
            var clickType = Type("Click КЦ");
            var click = new PaymentItem { Type = clickType, Sum = order.ResultSum };
            // Created is moved a day back after paying, so the check has to find a payment made
            // yesterday.
            _fixture.Servers.Click.Pay(click.Id.ToString(), order.ResultSum).Created = DateTime.Today.AddDays(-1);

            // While user 1's PIN is changed, both checks are expected to report unpaid; the
            // finally block restores it so the shared host stays usable even if an assertion
            // fails.
            Host.Users[1].Pin = "0000";
            try
            {
                Assert.False(payMe.CheckPayMePay(order, receiptId));
                Assert.False(click.CheckClickPay(null, order, Host));
            }
            finally
            {
                Host.Users[1].Pin = "PIN_PLACEHOLDER";
            }

            // With the PIN restored, both checks report paid and the payments appear as external
            // data on the order.
            Assert.True(payMe.CheckPayMePay(order, receiptId));
            Assert.Equal(receiptId, (string)PaidData(order, payMeType)["ReceiptId"]);
            Assert.True(click.CheckClickPay(null, order, Host));
            Assert.NotNull((string)PaidData(order, clickType)["PaymentId"]);
        }

        [Fact]
        public void Cooking_starts_on_a_later_change_when_it_failed_once_and_the_kitchen_screen_takes_every_separate_modifier_of_a_compound_item()
        {
            var order = Order("998901234567", 1);
            var type = Type("Click КЦ");
            order.Payments = new[] { new PaymentItem { Type = type, Sum = order.ResultSum } };
            // Writes a Click payment id to the order's external data through an edit session
            // submitted as user 0; this is the change expected to start cooking.
            void RecordPayment()
            {
                var session = Host.CreateEditSession();
                session.AddOrderExternalData(type.Id.ToString(), "{\"Data\":{\"PaymentId\":\"1\"}}", true, order);
                Host.SubmitChanges(new Credentials(Host.Users[0]), session);
            }

            int seen;
            // Journal lines written before this point are skipped below, so only a PIN error
            // caused here counts.
            lock (Host.Journal)
            {
                seen = Host.Journal.Count;
            }

            Host.Users[1].Pin = "0000";
            try
            {
                RecordPayment();
                WaitFor(() =>
                {
                    lock (Host.Journal)
                    {
                        return Host.Journal.Skip(seen).Any(line => line.StartsWith("[ЛОГ ERROR] Неверный PIN-код."));
                    }
                });
            }
            finally
            {
                Host.Users[1].Pin = "PIN_PLACEHOLDER";
            }

            // The first recording failed on user 1's PIN, and this second one, after the restore,
            // must start cooking.
            RecordPayment();
            AssertCooked(order);

            var hall = Order(null, 3);
            // Each call makes a new array, so every component gets its own separate modifier.
            KitchenItem[] Modifiers() => new[] { new KitchenItem { IsSeparate = true } };
            var compounds = new[]
            {
                new KitchenCompoundItem { CommonModifiers = Modifiers(), PrimaryComponent = new KitchenComponent { Modifiers = Modifiers() }, SecondaryComponent = new KitchenComponent { Modifiers = Modifiers() } },
                new KitchenCompoundItem { PrimaryComponent = new KitchenComponent { Modifiers = Modifiers() } }
            };
            Host.KitchenOrders.Add(new KitchenOrder { BaseOrderId = hall.Id, Items = compounds });

            hall.DoKitchenScreenCooking(Host);
            // A missing common-modifier list or secondary component counts as empty: the first
            // compound gives 3 modifiers (common, primary, secondary) and the second gives 1, so 4
            // in all, each expected at Processing1.
            var modifiers = compounds.SelectMany(item => (item.CommonModifiers ?? new IKitchenOrderModifierItem[0]).Concat(item.PrimaryComponent.Modifiers)
                .Concat(item.SecondaryComponent?.Modifiers ?? new IKitchenOrderModifierItem[0])).ToList();
            Assert.Equal(4, modifiers.Count);
            Assert.All(modifiers, item => Assert.Equal(KitchenOrderItemProcessingStatus.Processing1, item.ProcessingStatus));
        }

        [Fact]
        public void Ixtano_settings_check_access_and_fail_for_a_terminal_the_service_does_not_hold()
        {
            BaseViewModel viewModel = new IxtanoConfiguratorViewModel();
            var model = new IxtanoConfiguratorModel(Host);
            viewModel.Model = model;
            model.CheckAccess();
            // CheckAccess updates both statuses later, so they are polled.
            WaitFor(() => model.AccessMenuItems == AccessStatus.Success && model.AccessOrganization == AccessStatus.Success);

            model.TerminalId = "9999";
            model.CheckAccess();
            WaitFor(() => model.AccessOrganization == AccessStatus.Fail);
            Assert.True(_fixture.Logged("Не удалось получить информацию об организации. Введенный id терминала не найден в ответе сервера."));
        }

        [Fact]
        public void Click_settings_save_the_waiting_time_and_click_values_only_for_a_user_with_the_permission()
        {
            var saved = new ClickConfigLoader().Load();
            BaseViewModel viewModel = new ClickConfiguratorViewModel();
            var model = new ClickConfiguratorModel(Host);
            viewModel.Model = model;
            model.WaitingForPaymentInMinutes = 7;
            model.MerchantUserId = 4242;
            model.ConfigSave();
            // The saved waiting time is polled in the plugin's in-memory config, and
            // MerchantUserId is read back through ClickConfigLoader.
            WaitFor(() => Ixtano.PluginContext.IxtanoPluginConfig.WaitingForPaymentInMinutes == 7);
            Assert.Equal(4242, new ClickConfigLoader().Load().MerchantUserId);

            // Without EDIT_PLUGIN_SETTINGS the save must be refused with an error window and leave
            // 7 both in memory and in what IxtanoPluginConfigLoader loads; the permission is
            // restored right after the attempt.
            Host.Users[0].Permissions.Remove("EDIT_PLUGIN_SETTINGS");
            viewModel.Model = model = new ClickConfiguratorModel(Host);
            model.WaitingForPaymentInMinutes = 9;
            model.ConfigSave();
            Host.Users[0].Permissions.Add("EDIT_PLUGIN_SETTINGS");
            Assert.True(_fixture.Logged("[ОКНО ОШИБКИ] У пользователя Администратор нет права EDIT_PLUGIN_SETTINGS."));
            Assert.Equal(7, Ixtano.PluginContext.IxtanoPluginConfig.WaitingForPaymentInMinutes);
            Assert.Equal(7, new IxtanoPluginConfigLoader().Load().WaitingForPaymentInMinutes);

            // Writes back the Click config kept at the start and the default plugin config, then
            // drops both cache entries so later reads load the restored values.
            new ClickConfigLoader().Save(saved);
            new IxtanoPluginConfigLoader().Save(IxtanoPluginConfig.Default);
            Ixtano.PluginContext.AppCache.Remove("ClickConfig");
            Ixtano.PluginContext.AppCache.Remove("IxtanoPluginConfig");
        }

        [Fact]
        public void PayMe_settings_check_access_with_the_entered_credentials()
        {
            var model = new PayMeConfiguratorModel(Host);
            model.CheckAccess();
            WaitFor(() => model.Access == AccessStatus.Success);

            // Changing the password resets Access to None before any new check, and the next check
            // with it is expected to fail.
            model.CashRegisterPassword = "wrong-password";
            Assert.Equal(AccessStatus.None, model.Access);
            model.CheckAccess();
            WaitFor(() => model.Access == AccessStatus.Fail);
        }

        /// <summary>
        /// Holds one string in memory: SetCustomData replaces it, and GetCustomData returns it, or
        /// null if nothing was set.
        /// </summary>
        private sealed class PaymentDataContext : IPaymentDataContext
        {
            private string _data;

            public string GetCustomData() => _data;

            public void SetCustomData(string data) => _data = data;
        }
    }
}
