using Plugin.Ixtano.App.Extensions.Click;
using Plugin.Ixtano.App.Extensions.PayMe;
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
		var compositeDisposable = new CompositeDisposable();
		compositeDisposable.Add(PluginContext.Notifications.NavigatingToPaymentScreen
			.Subscribe(OnNavigatingToPaymentScreen));
		this._subscription = compositeDisposable;
	}

	private void OnNavigatingToPaymentScreen((Resto.Front.Api.Data.Orders.IOrder Item1, IPointOfSale Item2, Resto.Front.Api.IOperationService Item3, IViewManager Item4, INavigatingToPaymentScreenOperationContext Item5) arg)
	{
		try
		{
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

	private void CheckUnpayClick((Resto.Front.Api.Data.Orders.IOrder Item1, IPointOfSale Item2, Resto.Front.Api.IOperationService Item3, IViewManager Item4, INavigatingToPaymentScreenOperationContext Item5) arg)
	{
		if (arg.Item1.Payments.Where(item => item.Type.Id == arg.Item3.GetClickCallCenterPaymentType().Id).ToList().Any(item => !item.PaymentClickCompleted(arg.Item1)))
		{
			arg.Item4.ShowErrorPopup(string.Format("В заказе присутствуют не оплаченный платеж '{0}'.", "Click КЦ"));
			throw new OperationCanceledException();
		}
	}

	private void CheckUnpayPayMe((Resto.Front.Api.Data.Orders.IOrder Item1, IPointOfSale Item2, Resto.Front.Api.IOperationService Item3, IViewManager Item4, INavigatingToPaymentScreenOperationContext Item5) arg)
	{
		if (arg.Item1.Payments.Where(item => item.Type.Id == arg.Item3.GetPayMeCallCenterPaymentType().Id).ToList().Any(item => !item.PaymentPayMeCompleted(arg.Item1)))
		{
			arg.Item4.ShowErrorPopup(string.Format("В заказе присутствуют не оплаченный платеж '{0}'.", "PayMe КЦ"));
			throw new OperationCanceledException();
		}
	}

	public void Dispose()
	{
		_subscription.Dispose();
		GC.SuppressFinalize(this);
	}
}
