/*
 * Decides whether a Click payment on an order has gone through. The completion check reads the
 * per-order record stored under the payment type's id. The status check asks the merchant client
 * for the status. On confirmation, a background task writes that record through TrySetExternalData
 * and requests fiscalization.
 */
using Clients.Click.Enums;
using Plugin.Ixtano.App.Extensions.Order;
using Plugin.Ixtano.App.Models;
using Resto.Front.Api;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Serilog;
using System;
using System.Threading.Tasks;

namespace Plugin.Ixtano.App.Extensions.Click
{
    public static class ClickPaymentItemExtensions
    {
        public static bool PaymentClickCompleted(this IPaymentItem paymentItem, IOrder order)
        {
            // The record is keyed by the payment type id, so an order holds one Click record per
            // payment type; a record without PaymentId counts as not completed.
            if (order.GetExternalData<ClickPaymentCustomData>(paymentItem.Type.Id.ToString())?.PaymentId != null)
            {
                return true;
            }

            return false;
        }

        public static bool CheckClickPay(this IPaymentItem paymentItem, ClickPaymentCustomData customData, IOrder order, IOperationService operationService)
        {
            try
            {
                // The payment item's id is the identifier sent to the merchant client, and a null
                // response means the status is unknown, so the check fails.
                var resp = PluginContext.MerchantClient.GetPaymentStatus(paymentItem.Id.ToString());

                if (resp == null)
                {
                    return false;
                }

                if (resp.PaymentStatus == PaymentStatus.Confirmed)
                {
                    var saved = false;
                    var saving = Task.Run(() => 
                    {
                        try
                        {
                            // For delivery orders, the order's own phone replaces any phone in the
                            // passed custom data.
                            var phone = customData?.Phone;
                            if (order is IDeliveryOrder deliveryOrder)
                            {
                                phone = deliveryOrder.Phone;
                            }

                            var externalData = new ClickPaymentCustomData
                                {PaymentId = resp.PaymentId, Phone = phone};
                            order.TrySetExternalData(
                                paymentItem.Type.Id.ToString(),
                                externalData,
                                operationService);
                            // saved is set before fiscalization, so a failing fiscalization
                            // request is only logged and does not change what a delivery order's
                            // check returns.
                            saved = true;
                            var result = PluginContext.MerchantClient.PaymentFiscalization(order.ToFiscalRequest(resp.PaymentId));

                            Log.Information("Fiscalization request from 'click' service? return {FiscalResult}", result);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "Не удалось сохранить данные о платеже: {ErrorMessage}", ex.Message);
                        }
                    });

                    // Заказ доставки считается оплаченным, только когда данные платежа записаны в него; в зале окно ожидания не ждёт записи.
                    if (order is IDeliveryOrder)
                    {
                        saving.Wait();
                        return saved;
                    }

                    // Non-delivery orders report success as soon as the status is confirmed, while
                    // the record may still be being written.
                    return true;
                }
                return false;
            }
            catch (EntityAlreadyInUseException)
            {
                // Raised when the order is held by an open editor; the cashier sees this message
                // for ten seconds and the check fails.
                PluginContext.Operations.AddErrorMessage("Не удается завершить оплату заказа, пожалуйста закройте окно редактора.", TimeSpan.FromSeconds(10));
                return false;
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return false;
            }
        }
    }
}
