/*
 * Decides whether a PayMe payment on an order has gone through. The completion check reads the
 * per-order record under the payment type's id. The receipt check asks the receipt client about a
 * given receipt id. Once the receipt is paid, a background task records it on the order through
 * TrySetExternalData.
 */
using Clients.PayMe.Enums;
using Plugin.Ixtano.App.Extensions.Order;
using Plugin.Ixtano.App.Models;
using Resto.Front.Api;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Serilog;
using System;
using System.Threading.Tasks;

namespace Plugin.Ixtano.App.Extensions.PayMe
{
    public static class PayMePaymentItemExtensions
    {
        public static bool PaymentPayMeCompleted(this IPaymentItem paymentItem, IOrder order)
        {
            // Completed means a record with a ReceiptId exists under this payment type's id; a
            // missing record reads as not completed.
            if (order.GetExternalData<PayMePaymentCustomData>(paymentItem.Type.Id.ToString())?.ReceiptId != null)
            {
                return true;
            }

            return false;
        }

        public static bool CheckPayMePay(this IPaymentItem paymentItem, IOrder order, string receiptId)
        {
            try
            {
                var result = PluginContext.ReceiptClient.CheckReceipt(receiptId);
                // A null response, data or result is treated as not paid.
                if (result?.Data?.Result == null)
                {
                    return false;
                }

                var receiptCheckResult = result.Data.Result;
                if (receiptCheckResult.State == ReceiptState.Paid)
                {
                    var saved = false;
                    var saving = Task.Run(() => 
                    {
                        try
                        {
                            // The phone is carried over from the record already stored for this
                            // payment type, unless the order is a delivery order, whose own phone
                            // wins.
                            var phone = order.GetExternalData<PayMePaymentCustomData>(paymentItem.Type.Id.ToString())?.Phone;
                            if (order is IDeliveryOrder deliveryOrder)
                            {
                                phone = deliveryOrder.Phone;
                            }

                            // The new record carries the receipt id, which is what
                            // PaymentPayMeCompleted looks for.
                            order.TrySetExternalData(
                                paymentItem.Type.Id.ToString(),
                                new PayMePaymentCustomData {Phone = phone, ReceiptId = receiptId},
                                PluginContext.Operations);
                            saved = true;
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

                    // Unlike the Click check, no fiscalization is requested here, and a
                    // non-delivery order counts as paid before the record is written.
                    return true;
                }
                return false;
            }
            catch (EntityAlreadyInUseException)
            {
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
