/*
 * Handles the PayMe prepayment type for call-center delivery orders. Once an operator adds the
 * payment to a delivery order, the work moves to a background task: it checks that the order has a
 * phone, builds and pre-validates the fiscal receipt detail, creates a PayMe receipt and texts the
 * payment link to the customer. It then polls the payment status at a fixed interval until the
 * configured time runs out. Each failure is recorded on the order as a delivery problem rather
 * than thrown, so the operator's action is never blocked. Deleting the payment cancels the PayMe
 * receipt whose id was stored in the order's external data.
 */
using Polly;
using QRCoder;
using Clients.PayMe.Enums;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using Serilog;
using System;
using System.Threading.Tasks;
using Plugin.Ixtano.App.Extensions.PayMe;
using Plugin.Ixtano.App.Processors.Base;
using System.Windows;
using Clients.PayMe.Extensions;
using Plugin.Ixtano.App.Extensions;
using Plugin.Ixtano.App.Extensions.Order;
using Plugin.Ixtano.App.Wpf.Views;

namespace Plugin.Ixtano.App.Processors.PayMe
{
    /// <summary>
    /// Only delivery orders are handled; the same payment type added to a dine-in order is reported
    /// as an error, and the payment item is not removed automatically.
    /// </summary>
    internal sealed class PayMeCallCenterPaymentProcessor : CallCenterPaymentProcessorBase
    {
        /// <summary>
        /// Also quoted in PayMePaymentProcessor's error messages, which point delivery orders to
        /// this payment type, so renaming it changes that text as well.
        /// </summary>
        public const string PaymentName = "PayMe КЦ";
        public override string PaymentSystemName => PaymentName;

        /// <summary>
        /// Returns the new processor as the disposable registration, or null if construction
        /// throws; a license restriction gets its own log entry, and any other exception is logged
        /// with its message.
        /// </summary>
        public static IDisposable Register()
        {
            IDisposable disposableResult = null;

            try
            {
                disposableResult = new PayMeCallCenterPaymentProcessor();
                Log.Information("{ProcessorName} was registered.", nameof(PayMeCallCenterPaymentProcessor));
            }
            catch (LicenseRestrictionException exception)
            {
                Log.Error(exception, "{ProcessorName} was not registered.", nameof(PayMeCallCenterPaymentProcessor));
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);
            }

            return disposableResult;
        }

        /// <summary>
        /// Overload without a view manager, so a dine-in order can only be reported through the
        /// front's error message area.
        /// </summary>
        public override void OnPaymentAdded(IOrder order, Resto.Front.Api.Data.Payments.IPaymentItem paymentItem)
        {
            if (order is IDeliveryOrder deliveryOrder)
            {
                PayMePay(deliveryOrder, paymentItem);
            }
            else
            {
                PluginContext.Operations.AddErrorMessage($"Тип оплаты {paymentItem.Type.Name} не предназначен для использования в зале.\nДля корректной работы его необходимо удалить из заказа.");
            }
        }

        /// <summary>
        /// Same branching as the overload above, but the dine-in error appears as a popup through
        /// the supplied view manager.
        /// </summary>
        public override void OnPaymentAdded(IOrder order, Resto.Front.Api.Data.Payments.IPaymentItem paymentItem, IViewManager viewManager)
        {
            if (order is IDeliveryOrder deliveryOrder)
            {
                PayMePay(deliveryOrder, paymentItem);
            }
            else
            {
                viewManager.ShowErrorPopup($"Тип оплаты {paymentItem.Type.Name} не предназначен для использования в зале.\nДля корректной работы его необходимо удалить из заказа.");
            }
        }

        public override void OnPaymentDeleted(IOrder order, Resto.Front.Api.Data.Payments.IPaymentType paymentType)
        {
            // The custom data is keyed by the payment type id string; a payment that never got a
            // receipt has no entry, so there is nothing to cancel.
            var customData = PluginContext.Operations.GetOrderById(order.Id).GetExternalData<Models.PayMePaymentCustomData>(paymentType.Id.ToString());
            if (customData == null)
            {
                return;
            }

            // The cancel response is ignored, so a failed cancellation leaves no trace on the
            // order.
            PluginContext.ReceiptClient.CancelReceipt(customData.ReceiptId);
        }

        private void PayMePay(IDeliveryOrder deliveryOrder, Resto.Front.Api.Data.Payments.IPaymentItem paymentItem)
        {
            // Runs in the background so the payment-added handler returns at once; the whole wait
            // (possibly minutes) happens off the calling thread, and exceptions are only logged.
            Task.Run(() =>
            {
                try
                {
                    // The payment link can only be delivered by SMS, so without a phone there is
                    // no way to reach the customer.
                    if (string.IsNullOrWhiteSpace(deliveryOrder.Phone))
                    {
                        deliveryOrder.SetDeliveryProblem(PluginContext.Operations, "Отсутствует номер телефона, не возможно создать платеж.");

                        return;
                    }

                    try
                    {
                        // The result is discarded; the call only checks that the order can be
                        // fiscalised, so the customer is not sent a link for a receipt that cannot
                        // be built.
                        deliveryOrder.ToDetail(ReceiptType.Prepayment); // Предварительная проверка
                    }
                    catch (Exceptions.FiscalizationException exception)
                    {
                        deliveryOrder.SetDeliveryProblem(PluginContext.Operations, $"Предложите гостю другой способ оплаты.{exception.Message}");

                        return;
                    }

                    // The detail is built a second time here for the actual request; any null
                    // along the response chain leaves receipt null.
                    var receipt = PluginContext.ReceiptClient
                        .CreateReceipt(deliveryOrder.Id.ToString(), paymentItem.Sum, deliveryOrder.ToDetail(ReceiptType.Prepayment))?.Data?.Result?.Receipt;

                    // A receipt must be in the Wait state to be payable; anything else counts as a
                    // creation failure.
                    if (receipt is null || receipt.State != ReceiptState.Wait)
                    {
                        deliveryOrder.SetDeliveryProblem(PluginContext.Operations, "Не удалось провести оплату заказа, попробуйте еще раз или выберите другой тип оплаты.");

                        return;
                    }

                    var sendSmsInvoiceResult = PluginContext.ReceiptClient
                        .SendSmsInvoice(receipt.Id, deliveryOrder.Phone)?.Data?.Result?.Success;

                    // A null result (missing data in the response) counts as failure, the same as
                    // an explicit false.
                    if (sendSmsInvoiceResult != true)
                    {
                        deliveryOrder.SetDeliveryProblem(PluginContext.Operations, $"Отправить ссылку на номер не удалось.");

                        return;
                    }

                    // Blocks this background task until payment is seen or the wait expires.
                    if (!PayWait(deliveryOrder, paymentItem, receipt.Id))
                    {
                        deliveryOrder.SetDeliveryProblem(PluginContext.Operations, $"Время ожидания оплаты истекло.");
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(exception, exception.Message);
                }
            });
        }

        private bool PayWait(IDeliveryOrder deliveryOrder, Resto.Front.Api.Data.Payments.IPaymentItem paymentItem, string receiptId)
        {
            // With a 5-minute setting this is 300 seconds; at one check every 10 seconds that
            // gives 30 retries.
            var totalWaitingInSeconds = (int)TimeSpan
                .FromMinutes(PluginContext.IxtanoPluginConfig.WaitingForPaymentInMinutes).TotalSeconds;
            var sleepTimeSpan = TimeSpan.FromSeconds(10);

            // Retries while the check returns false. The first check runs at once, so 5 minutes
            // means 31 checks; a setting below 10 seconds allows no retries and only one check.
            // The overall result is the last check's result.
            return Policy
                .HandleResult<bool>(item => item == false)
                .WaitAndRetry(
                (int)(totalWaitingInSeconds / sleepTimeSpan.TotalSeconds),
                retryAttempt => sleepTimeSpan,
                (outcome, timeSpan, retryNumber, context) => { }
            ).Execute(() => paymentItem.CheckPayMePay(deliveryOrder, receiptId));
        }
    }
}
