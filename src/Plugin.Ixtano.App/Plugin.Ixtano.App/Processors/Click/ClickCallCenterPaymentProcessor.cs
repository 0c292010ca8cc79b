/*
 * Handles the call-center variant of Click payments, which is meant for delivery orders only. When
 * a payment of this type is added, ClickPay starts a background task that checks the order's phone
 * and fiscal data and creates an invoice through PluginContext.MerchantClient. PayWait then polls
 * CheckClickPay until it succeeds or the configured wait runs out. Problems are not thrown to the
 * caller but recorded on the order with SetDeliveryProblem. Deleting the payment reverses it using
 * the payment id stored in the order's external data under the payment type id.
 */
namespace Plugin.Ixtano.App.Processors.Click
{
    using System;

    using Plugin.Ixtano.App.Exceptions;
    using Plugin.Ixtano.App.Extensions;
    using Plugin.Ixtano.App.Extensions.Click;
    using Plugin.Ixtano.App.Extensions.Order;
    using Plugin.Ixtano.App.Processors.Base;

    using Polly;

    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Payments;
    using Resto.Front.Api.Exceptions;
    using Resto.Front.Api.UI;

    using Serilog;

    internal sealed class ClickCallCenterPaymentProcessor : CallCenterPaymentProcessorBase
    {
        /// <summary>
        /// Shared display name; ClickPaymentProcessor quotes it when it rejects delivery orders, to
        /// name the type that must be used instead.
        /// </summary>
        public const string PaymentName = "Click КЦ";

        public override string PaymentSystemName => PaymentName;

        /// <summary>
        /// Creates the processor and returns it as the disposable handle, or null when construction
        /// throws; a LicenseRestrictionException is logged as a failed registration, any other
        /// exception by its message.
        /// </summary>
        public static IDisposable Register()
        {
            IDisposable processor = null;
            try
            {
                processor = new ClickCallCenterPaymentProcessor();
                Log.Information("{ProcessorName} was registered.", nameof(ClickCallCenterPaymentProcessor));
            }
            catch (LicenseRestrictionException e)
            {
                Log.Error(e, "{ProcessorName} was not registered.", nameof(ClickCallCenterPaymentProcessor));
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }

            return processor;
        }

        /// <summary>
        /// Only delivery orders are paid here; for any other order the payment stays in place and
        /// the cashier is told to remove it. The overload below does the same but shows the message
        /// as a popup through the given view manager.
        /// </summary>
        public override void OnPaymentAdded(IOrder order, IPaymentItem paymentItem)
        {
            if (order is IDeliveryOrder deliveryOrder)
            {
                this.ClickPay(deliveryOrder, paymentItem);
            }
            else
            {
                PluginContext.Operations.AddErrorMessage($"Тип оплаты {paymentItem.Type.Name} не предназначен для использования в зале.\n"
                                                         + "Для корректной работы его необходимо удалить из заказа.");
            }
        }

        public override void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IViewManager viewManager)
        {
            if (order is IDeliveryOrder deliveryOrder)
            {
                this.ClickPay(deliveryOrder, paymentItem);
            }
            else
            {
                viewManager.ShowErrorPopup($"Тип оплаты {paymentItem.Type.Name} не предназначен для использования в зале.\n"
                                  + "Для корректной работы его необходимо удалить из заказа.");
            }
        }

        public override void OnPaymentDeleted(IOrder order, IPaymentType paymentType)
        {
            // The order is fetched again by id and its stored data is looked up with the payment
            // type id as a string key; when there is none, the method returns without calling the
            // merchant client.
            var orderExternalData = PluginContext.Operations.GetOrderById(order.Id).GetExternalData<Models.ClickPaymentCustomData>(paymentType.Id.ToString());
            if (orderExternalData == null)
            {
                return;
            }

            PluginContext.MerchantClient.PaymentReversal(orderExternalData.PaymentId);
        }

        private void ClickPay(IDeliveryOrder deliveryOrder, IPaymentItem paymentItem)
        {
            // Runs detached, so OnPaymentAdded returns at once; each outcome is reported as a
            // delivery problem on the order or, for unexpected exceptions, only logged.
            System.Threading.Tasks.Task.Run(
                () =>
                    {
                        try
                        {
                            var phone = deliveryOrder.Phone;
                            if (string.IsNullOrWhiteSpace(phone))
                            {
                                deliveryOrder.SetDeliveryProblem(PluginContext.Operations, "Отсутствует номер телефона, не возможно создать платеж.");
                                return;
                            }

                            try
                            {
                                // The fiscal request is built only to see whether it throws; a
                                // FiscalizationException stops the payment before any invoice is
                                // created.
                                deliveryOrder.ToFiscalRequest("");
                            }
                            catch (FiscalizationException fex)
                            {
                                deliveryOrder.SetDeliveryProblem(PluginContext.Operations, $"Предложите гостю другой способ оплаты.{fex.Message}");
                                return;
                            }

                            // The invoice goes to the order's phone for the item sum, with the
                            // payment item id as its reference.
                            var hasInvoice = PluginContext.MerchantClient.CreateInvoice(phone, paymentItem.Sum, paymentItem.Id.ToString());
                            if (!hasInvoice)
                            {
                                deliveryOrder.SetDeliveryProblem(PluginContext.Operations, "Не удалось провести оплату заказа, попробуйте еще раз или выберите другой тип оплаты.");
                                return;
                            }

                            var successPay = this.PayWait(deliveryOrder, paymentItem);
                            if (!successPay)
                            {
                                deliveryOrder.SetDeliveryProblem(PluginContext.Operations, "Время ожидания оплаты истекло.");
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Error(e, e.Message);
                        }
                    });
        }

        private bool PayWait(IDeliveryOrder deliveryOrder, IPaymentItem paymentItem)
        {
            // Turns the configured minutes into a number of 10-second waits: with 5 minutes, 300
            // seconds / 10 gives 30 retries, so CheckClickPay runs up to 31 times over about 300
            // seconds; the int casts truncate fractions.
            var maxQueryDuration = (int)TimeSpan.FromMinutes(PluginContext.IxtanoPluginConfig.WaitingForPaymentInMinutes).TotalSeconds;
            var sleepTimeSpan = TimeSpan.FromSeconds(10);
            var retryCount = (int)(maxQueryDuration / sleepTimeSpan.TotalSeconds);

            // Only a false result triggers a retry; an exception from CheckClickPay is not handled
            // by the policy and reaches the catch in ClickPay, which logs it.
            var retryPolicy = Policy.HandleResult<bool>(item => item == false)
                .WaitAndRetry(retryCount, retryAttempt => sleepTimeSpan, (outcome, timeSpan, retryNumber, context) => { });

            return retryPolicy.Execute(() => paymentItem.CheckClickPay(null, deliveryOrder, PluginContext.Operations));
        }
    }
}
