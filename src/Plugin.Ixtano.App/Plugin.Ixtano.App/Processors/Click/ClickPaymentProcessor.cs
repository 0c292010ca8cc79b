/*
 * Implements Click payments at the POS for hall orders through the front API's IPaymentProcessor
 * interface. CollectData runs first: it checks that a fiscal request can be built, rejects
 * delivery orders, and asks for a guest phone, storing it in the payment data context. Pay then
 * reads that phone back and either sends an invoice to it or prints a receipt with a pay-link QR
 * code. RunPaymentWaiter then shows a waiting view, mirrored on a second monitor when one exists,
 * until CheckClickPay confirms payment or the cashier cancels. Cancellation and failure exceptions
 * pass through unchanged; other exceptions are logged and rethrown as
 * PaymentActionFailedException.
 */
using System;
using System.Threading;
using System.Windows;
using Awesome.Iiko.ViewSession.Helpers;
using Plugin.Ixtano.App.Exceptions;
using Plugin.Ixtano.App.Extensions;
using Plugin.Ixtano.App.Extensions.Click;
using Plugin.Ixtano.App.Extensions.Order;
using Plugin.Ixtano.App.Models;
using Plugin.Ixtano.App.Wpf.Views;
using Plugin.Ixtano.App.Wpf.Views.GuestScreen;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.Ixtano.App.Processors.Click
{
    internal sealed class ClickPaymentProcessor : MarshalByRefObject, IPaymentProcessor
    {
        public const string PaymentKey = "clickpay";

        public string PaymentSystemKey => PaymentKey;

        public string PaymentSystemName => "Click external pay";

        public ClickPaymentProcessor()
        {
        }

        /// <summary>
        /// Returning null keeps this MarshalByRefObject alive for as long as its application domain
        /// instead of letting a remoting lease expire it.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Registers a new instance with the host and returns the registration handle, or null when
        /// registration throws; a LicenseRestrictionException is logged as a failed registration.
        /// </summary>
        public static IDisposable Register()
        {
            IDisposable registration = null;
            try
            {
                registration = PluginContext.Operations.RegisterPaymentSystem(new ClickPaymentProcessor(), false);
                Log.Information("{ProcessorName} was registered.", nameof(ClickPaymentProcessor));
            }
            catch (LicenseRestrictionException e)
            {
                Log.Error(e, "{ProcessorName} was not registered.", nameof(ClickPaymentProcessor));
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }

            return registration;
        }

        /// <summary>
        /// Runs before Pay. A fiscalization error cancels the action after a popup, and a delivery
        /// order fails with a message naming the call-center type. Otherwise the phone keyboard is
        /// shown, so the phone is already in the context when Pay runs.
        /// </summary>
        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            var order = PluginContext.Operations.GetOrderById(orderId);
            CheckFiscalOrThrowException(order, viewManager);
            if (order is IDeliveryOrder)
            {
                throw new PaymentActionFailedException($"Зака доставки необходимо оплачивать через оплату с типом {ClickCallCenterPaymentProcessor.PaymentName}");
            }

            this.ShowPhoneKeyboard(context);
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // The item is deleted in its own edit session and submitted before throwing, so the
            // order is not left holding a payment this processor refuses.
            if (order is IDeliveryOrder)
            {
                var editSession = operationService.CreateEditSession();
                editSession.DeletePaymentItem(paymentItem, order);
                editSession.SubmitChanges(operationService);

                throw new PaymentActionFailedException($"Зака доставки необходимо оплачивать через оплату с типом {ClickCallCenterPaymentProcessor.PaymentName}");
            }
        }

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // orderId must have a value; this lookup sits outside the try, so its exceptions reach
            // the caller unwrapped. Without stored external data the return completes without
            // calling the merchant client.
            var orderExternalData = PluginContext.Operations.GetOrderById(orderId.Value).GetExternalData<ClickPaymentCustomData>(paymentTypeId.ToString());
            // Cancelled and failed payment exceptions are rethrown unchanged so their messages
            // reach the host; only other exceptions are logged and wrapped as failures, the same
            // pattern every private step below uses.
            try
            {
                if (orderExternalData != null)
                {
                    var result = PluginContext.MerchantClient.PaymentReversal(orderExternalData.PaymentId);
                    // A false result from the reversal becomes a failure, so the host sees the
                    // return as not done.
                    if (!result)
                    {
                        throw new PaymentActionFailedException("Не удалось выполнить возврат средств, повторите запрос позже.");
                    }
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
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                throw new PaymentActionFailedException(e.Message);
            }
        }

        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // The returned data carries the phone when one was used and is handed to CheckClickPay
            // while waiting.
            var externalData = this.CreatePaymentLinkAndSendPush(order, paymentItem, context);
            this.RunPaymentWaiter(externalData, order, paymentItem);
        }

        private ClickPaymentCustomData CreatePaymentLinkAndSendPush(IOrder order, IPaymentItem paymentItem, IPaymentDataContext context)
        {
            try
            {
                // Reads what ShowPhoneKeyboard stored; a missing context value, missing data or
                // blank phone all take the no-phone branch below, so a phone entered as only
                // spaces counts as absent.
                var customData = context.GetCustomData<PaymentCustomData<ClickPaymentCustomData>>();
                if (!string.IsNullOrWhiteSpace(customData?.Data?.Phone))
                {
                    // The invoice uses the item sum and the payment item id, the same arguments
                    // later passed to GetPayLink in RunPaymentWaiter.
                    var invoiceResult = PluginContext.MerchantClient.CreateInvoice(customData.Data.Phone, paymentItem.Sum, paymentItem.Id.ToString());
                    if (!invoiceResult)
                    {
                        throw new PaymentActionFailedException("Не удалось провести операцию.\nПовторите позже или выберите другой тип оплаты.");
                    }

                    PluginContext.Operations.AddNotificationMessage($"Ссылка для оплаты была отправлена на номер: {customData.Data.Phone}.", TimeSpan.FromSeconds(5));
                    return new ClickPaymentCustomData
                               {
                                   Phone = customData.Data.Phone
                               };
                }

                // Without a phone the guest is served by a printed receipt: the reason, a heading
                // and the QR code of the pay link are built as printer markup and printed through
                // the operations service.
                PluginContext.Operations.AddNotificationMessage("Оплата применена без номера телефона.", TimeSpan.FromSeconds(5));

                var reason = "Для заказа номер телефона не был указан.";
                var link = PluginContext.MerchantClient.GetPayLink(paymentItem.Sum, paymentItem.Id.ToString());

                var xRoot = new System.Xml.Linq.XElement(
                    "left",
                    new System.Xml.Linq.XElement("split", reason),
                    new System.Xml.Linq.XElement("np"),
                    new System.Xml.Linq.XElement("split", "QR code для оплаты:"),
                    link.GetQrCode());
                PluginContext.Operations.Print(xRoot);

                // An empty data object is returned rather than null, so CheckClickPay still
                // receives an instance.
                return new ClickPaymentCustomData();
            }
            catch (PaymentActionCancelledException)
            {
                throw;
            }
            catch (PaymentActionFailedException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                throw new PaymentActionFailedException(e.Message);
            }
        }

        private void RunPaymentWaiter(ClickPaymentCustomData customData, IOrder order, IPaymentItem paymentItem)
        {
            try
            {
                // exception starts as a cancellation and is cleared only by the success callback,
                // so closing the view any other way ends in PaymentActionCancelledException.
                var exception = new PaymentActionCancelledException();
                Wpf.Views.GuestScreen.GuestQrCodeView guestQrCodeView = null;

                // The same pay link is shown as the guest QR code in every state of the guest
                // window.
                var qrValue = PluginContext.MerchantClient.GetPayLink(paymentItem.Sum, paymentItem.Id.ToString());
                var description = "Отсканируйте QR-код для\u00A0оплаты Click";

                PluginContext.ViewSession.ShowView(
                    () =>
                        {
                            return WaitPayView.Generator(
                                "CLICK",
                                "Ожидание оплаты гостя",
                                view =>
                                    {
                                        view.Dispatcher.Invoke(
                                            () =>
                                                {
                                                    try
                                                    {
                                                        // The guest window is shown only when a non-primary
                                                        // screen exists; any error while showing it is
                                                        // logged and does not stop the waiting view.
                                                        var screen = ScreenHelper.GetScreen(item => item.Primary == false);
                                                        if (screen != null)
                                                        {
                                                            guestQrCodeView = GuestQrCodeView.Generator() as GuestQrCodeView;
                                                            guestQrCodeView.Show();
                                                            guestQrCodeView.Model.SetNormalState(
                                                                "ОЖИДАЕТ ОПЛАТЫ",
                                                                description,
                                                                qrValue);
                                                        }
                                                        else
                                                        {
                                                            Log.Information("There is no guest screen, a second monitor is required to display the QR-code");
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
                                        // Success clears the pending exception, switches the guest
                                        // window to its paid state and closes the waiting view.
                                        exception = null;
                                        guestQrCodeView?.Dispatcher.Invoke(() => { guestQrCodeView?.Model.SetSuccessState("ОПЛАЧЕНО", description, qrValue); });
                                        PluginContext.ViewSession.Close();
                                    },
                                () =>
                                    {
                                        // Cancel puts a cancellation back, switches the guest
                                        // window to its cancelled state and closes the waiting
                                        // view.
                                        exception = new PaymentActionCancelledException();
                                        guestQrCodeView?.Dispatcher.Invoke(() => { guestQrCodeView?.Model.SetFailState("ОТМЕНА", description, qrValue); });
                                        PluginContext.ViewSession.Close();
                                    },
                                () => paymentItem.CheckClickPay(customData, order, PluginContext.Operations));
                        });

                // Closes the guest window two seconds later on its own dispatcher, leaving its
                // final paid or cancelled state visible meanwhile; this is scheduled whether or
                // not payment succeeded.
                System.Threading.Tasks.Task.Run(
                    () =>
                        {
                            Thread.Sleep(TimeSpan.FromSeconds(2));
                            guestQrCodeView?.Dispatcher.Invoke(() => { guestQrCodeView?.Close(); });
                        });

                // Thrown after the guest window close is scheduled, so a cancelled payment still
                // clears the guest screen.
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
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                throw new PaymentActionFailedException(e.Message);
            }
        }

        private void CheckFiscalOrThrowException(IOrder order, IViewManager viewManager)
        {
            try
            {
                // Built only to check that fiscalization succeeds; on failure the cashier sees the
                // reason and the action is cancelled rather than failed.
                order.ToFiscalRequest("");
            }
            catch (FiscalizationException fex)
            {
                viewManager.ShowOkPopup("Ошибка фискализации", $"Предложите гостю другой способ оплаты.\n\n{fex.Message}");
                throw new PaymentActionCancelledException();
            }
        }

        private void ShowPhoneKeyboard(IPaymentDataContext context)
        {
            try
            {
                // As in RunPaymentWaiter, closing the keyboard without confirming leaves the
                // cancellation in place.
                var exception = new PaymentActionCancelledException();
                string phone = null;
                PluginContext.ViewSession.ShowView(
                    () => PhoneKeyboardView.Generator(
                        "CLICK",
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

                // The phone is saved in the context for CreatePaymentLinkAndSendPush; confirming
                // an empty entry stores an empty phone, and Pay then prints the QR code instead of
                // sending an invoice.
                context.SetCustomData(new PaymentCustomData<ClickPaymentCustomData> { Data = new ClickPaymentCustomData { Phone = phone } });
            }
            catch (PaymentActionCancelledException)
            {
                throw;
            }
            catch (PaymentActionFailedException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                throw new PaymentActionFailedException(e.Message);
            }
        }

        #region Not implemented

        /// <summary>
        /// Always reports that a silent payment is not possible for this payment type.
        /// </summary>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            return false;
        }

        public void EmergencyCancelPaymentSilently(
            decimal sum,
            Guid? orderId,
            Guid paymentTypeId,
            Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier,
            IReceiptPrinter printer,
            IPaymentDataContext context)
        {
        }

        public void ReturnPaymentWithoutOrder(
            decimal sum,
            Guid? orderId,
            Guid paymentTypeId,
            IPointOfSale pointOfSale,
            IUser cashier,
            IReceiptPrinter printer,
            IViewManager viewManager)
        {
        }

        public void PaySilently(
            decimal sum,
            IOrder order,
            IPaymentItem paymentItem,
            Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier,
            IReceiptPrinter printer,
            IPaymentDataContext context)
        {
        }

        public void EmergencyCancelPayment(
            decimal sum,
            Guid? orderId,
            Guid paymentTypeId,
            Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier,
            IReceiptPrinter printer,
            IViewManager viewManager,
            IPaymentDataContext context)
        {
        }

        public bool OnPreliminaryPaymentEditing(
            IOrder order,
            IPaymentItem paymentItem,
            IUser cashier,
            IOperationService operationService,
            IReceiptPrinter printer,
            IViewManager viewManager,
            IPaymentDataContext context)
        {
            return false;
        }

        #endregion
    }
}
