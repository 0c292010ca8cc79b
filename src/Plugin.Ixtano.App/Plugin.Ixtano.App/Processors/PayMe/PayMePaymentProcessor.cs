/*
 * Implements the PayMe payment system for dine-in orders through the front's payment processor
 * interface. CollectData runs a fiscal pre-check, rejects delivery orders and asks the cashier for
 * a phone number, which it stores in the payment data context. Pay then reads that phone, creates
 * a PayMe receipt and either texts the link or prints a QR code, and opens a wait view that polls
 * the payment status while a second monitor, if present, shows the QR code to the guest. The
 * payment succeeds only if the wait view reports success; otherwise it throws a cancellation.
 * ReturnPayment cancels the receipt whose id is kept in the order's external data.
 */
using Clients.PayMe.Enums;
using Plugin.Ixtano.App.Extensions;
using Plugin.Ixtano.App.Extensions.Order;
using Plugin.Ixtano.App.Extensions.PayMe;
using Plugin.Ixtano.App.Models;
using Plugin.Ixtano.App.Wpf.Views;
using Polly;
using QRCoder;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using Awesome.Iiko.ViewSession.Helpers;
using Clients.PayMe.Extensions;
using Plugin.Ixtano.App.Wpf.Views.GuestScreen;

namespace Plugin.Ixtano.App.Processors.PayMe
{
    /// <summary>
    /// Derives from MarshalByRefObject because the instance is passed to the front across an
    /// application-domain boundary when it is registered.
    /// </summary>
    [Serializable]
    internal sealed class PayMePaymentProcessor : MarshalByRefObject, IPaymentProcessor
    {
        public const string PaymentKey = "paymepay";

        public string PaymentSystemKey => PaymentKey;

        public string PaymentSystemName => "PayMe external pay";

        /// <summary>
        /// Returning null gives the remoting lease no expiry, so the proxy held by the front stays
        /// valid for as long as the plugin runs.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public static IDisposable Register()
        {
            IDisposable disposableResult = null;

            try
            {
                // The registration handle returned here is what the caller disposes to unregister;
                // if registration throws, null is returned and the error is logged.
                disposableResult = PluginContext.Operations.RegisterPaymentSystem(new PayMePaymentProcessor(), false);
                Log.Information("{ProcessorName} was registered.", nameof(PayMePaymentProcessor));
            }
            catch (LicenseRestrictionException exception)
            {
                Log.Error(exception, "{ProcessorName} was not registered.", nameof(PayMePaymentProcessor));
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);
            }

            return disposableResult;
        }

        /// <summary>
        /// The first step of a payment: it fails before anything is sent to PayMe if the order
        /// cannot be fiscalised or is a delivery order, and otherwise stores the phone (or null)
        /// for Pay to read.
        /// </summary>
        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            var order = PluginContext.Operations.GetOrderById(orderId);

            // Throws a cancellation after showing a popup, so the cashier sees the reason rather
            // than a generic failure.
            CheckFiscalOrThrowException(order, viewManager);

            if (order is IDeliveryOrder)
            {
                throw new PaymentActionFailedException($"Зака доставки необходимо оплачивать через оплату с типом {PayMeCallCenterPaymentProcessor.PaymentName}");
            }

            ShowPhoneKeyboard(context);
        }

        /// <summary>
        /// Guards against delivery orders reaching this payment type by another route: the item is
        /// deleted in its own edit session before the failure is thrown.
        /// </summary>
        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            if (order is IDeliveryOrder)
            {
                var session = operationService.CreateEditSession();
                session.DeletePaymentItem(paymentItem, order);
                session.SubmitChanges(operationService);
                throw new PaymentActionFailedException($"Зака доставки необходимо оплачивать через оплату с типом {PayMeCallCenterPaymentProcessor.PaymentName}");
            }
        }

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // orderId is dereferenced without a check, and the receipt id comes from external data
            // keyed by the payment type id string; a missing entry ends up in the generic catch
            // and is rethrown as a failed action.
            var customData = PluginContext.Operations.GetOrderById(orderId.Value).GetExternalData<PayMePaymentCustomData>(paymentTypeId.ToString());

            try
            {
                var response = PluginContext.ReceiptClient
                    .CancelReceipt(customData.ReceiptId)?.Data?.Result?.Receipt;

                // A refund counts only when the receipt comes back in the Cancel state; a null
                // response or any other state is a failure.
                if (response is null || response.State != ReceiptState.Cancel)
                {
                    throw new PaymentActionFailedException("Не удалось выполнить возврат средств, повторите запрос позже.");
                }
            }
            catch (PaymentActionCancelledException)
            {
                throw;
            }
            catch(PaymentActionFailedException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // Exceptions that are neither cancellation nor failure are logged and converted to
                // a failed action, so the front only ever sees the two payment exception types.
                Log.Error(exception, exception.Message);
                throw new PaymentActionFailedException(exception.Message);
            }
        }

        /// <summary>
        /// The returned custom data is used only to start the waiter; this method does not write it
        /// to the order.
        /// </summary>
        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            var customData = CreatePaymentLinkAndSendPush(order, paymentItem, context);

            RunPaymentWaiter(customData, order, paymentItem);
        }

        private PayMePaymentCustomData CreatePaymentLinkAndSendPush(IOrder order, IPaymentItem paymentItem, IPaymentDataContext context)
        {
            // Reads the phone stored by ShowPhoneKeyboard; the context, its data or the phone may
            // all be null, and that is treated as no phone.
            var customData = context.GetCustomData<PaymentCustomData<PayMePaymentCustomData>>();

            try
            {
                // A null, empty or whitespace phone skips the SMS step and goes to the QR
                // printout.
                var sendSms = !string.IsNullOrWhiteSpace(customData?.Data?.Phone);

                var receipt =  PluginContext.ReceiptClient
                    .CreateReceipt(order.Id.ToString(), paymentItem.Sum, order.ToDetail(ReceiptType.Prepayment))?.Data?.Result?.Receipt;

                // Only a receipt in the Wait state can be paid; every other outcome falls through
                // to the failure thrown below.
                if (receipt != null && receipt.State == ReceiptState.Wait)
                {
                    PluginContext.Operations
                        .AddNotificationMessage("Оплата успешно создана.", TimeSpan.FromSeconds(5));
                    
                    if (sendSms) 
                    {
                        var resultSmsInvoice = PluginContext.ReceiptClient
                            .SendSmsInvoice(receipt.Id, customData.Data.Phone)?.Data?.Result?.Success == true;

                        if (resultSmsInvoice)
                        {
                            PluginContext.Operations
                                .AddNotificationMessage($"Ссылка для оплаты была отправлена на номер: {customData.Data.Phone}.", TimeSpan.FromSeconds(5));
                        }
                        else
                        {
                            PluginContext.Operations
                                .AddErrorMessage($"Отправить ссылку на номер не удалось.", TimeSpan.FromSeconds(8));
                            
                            // Cleared so the check below prints the QR code as a fallback when the
                            // SMS could not be sent.
                            sendSms = false;
                        }
                    }
                    else
                    {
                        PluginContext.Operations
                            .AddNotificationMessage("Оплата применена без номера телефона.", TimeSpan.FromSeconds(5));
                    }

                    // The printed slip holds a QR code of the pay link, so the guest can pay by
                    // scanning the paper instead of using a texted link.
                    if (!sendSms)
                    {
                        var textRow = "Для заказа номер телефона не был указан.";
                        var payLink = PluginContext.PayMeConfig.GetPayLink(receipt.Id);
                        var xView = new XElement("left",
                            new XElement("split", textRow),
                            new XElement("np"),
                            new XElement("split", "QR code для оплаты:"),
                            payLink.GetQrCode());

                        PluginContext.Operations.Print(xView);
                    }

                    // The phone may be null here; the receipt id is what the waiter needs to poll
                    // status.
                    return new PayMePaymentCustomData()
                    {
                        Phone = customData?.Data?.Phone,
                        ReceiptId = receipt.Id
                    };
                }

                // Reached when the receipt is null or not in the Wait state.
                throw new PaymentActionFailedException("Не удалось провести операцию.\nПовторите позже или выберите другой тип оплаты.");
            }
            catch (PaymentActionCancelledException)
            {
                throw;
            }
            catch (PaymentActionFailedException)
            {
                throw;
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);
                throw new PaymentActionFailedException(exception.Message);
            }
        }

        private void RunPaymentWaiter(
            PayMePaymentCustomData customData,
            IOrder order,
            IPaymentItem paymentItem
        )
        {
            // Passed to the wait view as its payment check; it queries PayMe for this receipt id
            // each time it is called.
            bool IsPaid()
            {
                return paymentItem.CheckPayMePay(order, customData.ReceiptId);
            }

            try
            {
                // Starts as a cancellation, and only the success callback clears it, so closing
                // the view by any other route leaves the payment cancelled.
                Exception exception = new PaymentActionCancelledException();

                GuestQrCodeView guestQrCodeView = null;

                // The same pay link is used for the QR code on the guest screen in the normal,
                // success and fail states.
                var qrValue = PluginContext.PayMeConfig.GetPayLink(customData.ReceiptId);
                var description = "Отсканируйте QR-код для\u00A0оплаты PayMe";

                PluginContext.ViewSession.ShowView(() => 
                    WaitPayView.Generator(
                        "PAYME", 
                        "Ожидание оплаты гостя", 
                        view =>
                        {
                            view.Dispatcher.Invoke(
                                () =>
                                {
                                    try
                                    {
                                        // The guest QR window opens only when a non-primary screen
                                        // exists; without one, only the cashier's wait view is
                                        // shown and the attempt is just logged.
                                        if (ScreenHelper.GetScreen(item => !item.Primary) != null)
                                        {
                                            guestQrCodeView = GuestQrCodeView.Generator() as GuestQrCodeView;
                                            guestQrCodeView.Show();
                                            guestQrCodeView.Model.SetNormalState("ОЖИДАЕТ ОПЛАТЫ", description, qrValue);
                                        }
                                        else
                                        {
                                            Log.Information(
                                                "There is no guest screen, a second monitor is required to display the QR-code");
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Information("Гостевое окно не удалось вывести: {ErrorMEssage}", e.Message);
                                    }
                                });
                        },
                        () =>
                        {
                            // Clearing the exception is what makes Pay complete successfully once
                            // the view closes.
                            exception = null;

                            guestQrCodeView?.Dispatcher.Invoke(() => guestQrCodeView?.Model.SetSuccessState("ОПЛАЧЕНО", description, qrValue));

                            PluginContext.ViewSession.Close();
                        },
                        () =>
                        {
                            // Cancelling by the cashier sets a fresh cancellation and shows the
                            // fail state on the guest screen.
                            exception = new PaymentActionCancelledException();

                            guestQrCodeView?.Dispatcher.Invoke(() => guestQrCodeView?.Model.SetFailState("ОТМЕНА", description, qrValue));

                            PluginContext.ViewSession.Close();
                        },
                        IsPaid));

                Task.Run(() =>
                {
                    // Leaves the final paid or cancelled state on the guest screen for about two
                    // seconds before closing it; this runs in the background, so Pay does not wait
                    // for it.
                    Thread.Sleep(TimeSpan.FromSeconds(2));

                    guestQrCodeView?.Dispatcher.Invoke(() => { guestQrCodeView?.Close(); });
                });

                // Throws the cancellation unless the success callback ran, which makes the front
                // treat the payment as not made.
                if (exception != null)
                {
                    throw exception;
                }
            }
            catch (PaymentActionCancelledException)
            {
                throw;
            }
            catch (PaymentActionFailedException)
            {
                throw;
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);
                throw new PaymentActionFailedException(exception.Message);
            }
        }

        private void CheckFiscalOrThrowException(IOrder order, IViewManager viewManager)
        {
            try
            {
                // The result is discarded; only a FiscalizationException matters, as it means the
                // order cannot be fiscalised with this payment.
                order.ToDetail(ReceiptType.Prepayment); // Предварительная проверка
            }
            catch (Exceptions.FiscalizationException exception)
            {
                viewManager.ShowOkPopup("Ошибка фискализации", $"Предложите гостю другой способ оплаты.\n\n{exception.Message}");

                // A cancellation rather than a failure, since the cashier has already been told
                // why in the popup.
                throw new PaymentActionCancelledException();
            }
        }

        private void ShowPhoneKeyboard(IPaymentDataContext context)
        {
            try
            {
                // Starts as a cancellation; only entering a phone clears it, so dismissing the
                // keyboard cancels the payment.
                Exception exception = new PaymentActionCancelledException();

                string phone = null;

                PluginContext.ViewSession.ShowView(() => PhoneKeyboardView.Generator(
                    "PAYME",
                    "Введите номер телефона для отправки ссылки на оплату",
                    arg =>
                    {
                        exception = null;
                        phone = arg;
                        PluginContext.ViewSession.Close();
                    },
                    () =>
                    {
                        exception = new PaymentActionCancelledException();
                        PluginContext.ViewSession.Close();
                    }));

                if (exception != null)
                {
                    throw exception;
                }

                // Stored whether or not the entered phone is blank; CreatePaymentLinkAndSendPush
                // decides later whether to send an SMS.
                context.SetCustomData(new PaymentCustomData<PayMePaymentCustomData>
                {
                    Data = new PayMePaymentCustomData
                    {
                        Phone = phone
                    }
                });
            }
            catch (PaymentActionCancelledException)
            {
                throw;
            }
            catch (PaymentActionFailedException)
            {
                throw;
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);
                // Unlike the other methods, unexpected errors here become a cancellation rather
                // than a failure.
                throw new PaymentActionCancelledException();
            }
        }

        /// <summary>
        /// Returns false for every sum and order, so this processor never reports that it can pay
        /// silently.
        /// </summary>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            return false;
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
        }

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            return false;
        }
    }
}
