/*
 * Blocks the move to the payment screen while the order holds an unfinished Click or PayMe
 * call-center payment. The handler subscribes when it is created and unsubscribes on Dispose. Each
 * check shows an error popup and throws OperationCanceledException, which is rethrown to the
 * notification's caller. Any other error is only logged, so the move is not blocked.
 */
using Plugin.Ixtano.App.Extensions.Click;
using Plugin.Ixtano.App.Extensions.PayMe;
using Plugin.Ixtano.App.Processors.Click;
using Plugin.Ixtano.App.Processors.PayMe;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;
using Serilog;
using System;
using System.Linq;
using System.Reactive.Disposables;

namespace Plugin.Ixtano.App.Handlers;

public sealed class ScreenChangeHandler : IDisposable
{
	private readonly IDisposable _subscription;

	internal ScreenChangeHandler()
	{
		_subscription = new CompositeDisposable
		{
			PluginContext.Notifications.NavigatingToPaymentScreen.Subscribe(OnNavigatingToPaymentScreen)
		};
	}

	private void OnNavigatingToPaymentScreen((Resto.Front.Api.Data.Orders.IOrder order, IPointOfSale pos, Resto.Front.Api.IOperationService os, IViewManager vm, INavigatingToPaymentScreenOperationContext context) arg)
	{
		try
		{
			// The Click check runs first; if it throws, the PayMe check is skipped.
			CheckUnpayClick(arg);
			CheckUnpayPayMe(arg);
		}
		catch (OperationCanceledException)
		{
			throw;
		}
		catch (Exception e)
		{
			Log.Error(e, e.Message);
		}
	}

	private void CheckUnpayClick((Resto.Front.Api.Data.Orders.IOrder order, IPointOfSale pos, Resto.Front.Api.IOperationService os, IViewManager vm, INavigatingToPaymentScreenOperationContext context) arg)
	{
		// Takes the payments whose type id matches the Click call-center type and fails if
		// PaymentClickCompleted is false for any of them.
		if (arg.order.Payments.Where(item => item.Type.Id == arg.os.GetClickCallCenterPaymentType().Id).ToList().Any(item => !item.PaymentClickCompleted(arg.order)))
		{
			arg.vm.ShowErrorPopup(string.Format("В заказе присутствуют не оплаченный платеж '{0}'.", ClickCallCenterPaymentProcessor.PaymentName));
			throw new OperationCanceledException();
		}
	}

	private void CheckUnpayPayMe((Resto.Front.Api.Data.Orders.IOrder order, IPointOfSale pos, Resto.Front.Api.IOperationService os, IViewManager vm, INavigatingToPaymentScreenOperationContext context) arg)
	{
		// Same check as the Click one, for the PayMe call-center payment type.
		if (arg.order.Payments.Where(item => item.Type.Id == arg.os.GetPayMeCallCenterPaymentType().Id).ToList().Any(item => !item.PaymentPayMeCompleted(arg.order)))
		{
			arg.vm.ShowErrorPopup(string.Format("В заказе присутствуют не оплаченный платеж '{0}'.", PayMeCallCenterPaymentProcessor.PaymentName));
			throw new OperationCanceledException();
		}
	}

	public void Dispose()
	{
		_subscription.Dispose();
		GC.SuppressFinalize(this);
	}
}
