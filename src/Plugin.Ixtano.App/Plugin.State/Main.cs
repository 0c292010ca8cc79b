/*
 * Moves paid call-center delivery orders into cooking. On each delivery-order change it checks
 * whether the order has a completed Click or PayMe call-center payment. The first time such an
 * order is seen, cooking starts on a background task. CookingOrders remembers orders already sent,
 * so later change events do not start cooking twice, and Stop clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Ixtano.App.Extensions.Click;
using Plugin.Ixtano.App.Extensions.Order;
using Plugin.Ixtano.App.Extensions.PayMe;
using Plugin.Ixtano.App.Processors.Click;
using Plugin.Ixtano.App.Processors.PayMe;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.State
{
	public static class Main
	{
		/// <summary>
		/// Ids of orders sent to cooking. Access is locked because the cooking task removes entries
		/// from a pool thread.
		/// </summary>
		private static readonly HashSet<Guid> CookingOrders = new HashSet<Guid>();

		public static void Run(Stack<IDisposable> subscriptions)
		{
			subscriptions.Push(PluginContext.Notifications.DeliveryOrderChanged.Subscribe(args => OnDeliveryOrderChanged(args.Entity)));
		}

		public static void Stop()
		{
			lock (CookingOrders)
			{
				CookingOrders.Clear();
			}
		}

		private static void OnDeliveryOrderChanged(IDeliveryOrder order)
		{
			try
			{
				// An order counts as paid when any one payment is a completed Click or PayMe
				// call-center payment; && binds tighter than ||, so each type name is paired with
				// its own completion check.
				var paid = order.Payments.Any(item => IsPaymentType(item, ClickCallCenterPaymentProcessor.PaymentName) && item.PaymentClickCompleted(order)
					|| IsPaymentType(item, PayMeCallCenterPaymentProcessor.PaymentName) && item.PaymentPayMeCompleted(order));
				lock (CookingOrders)
				{
					// Add returns false for an order already in the set, so only the first paid
					// event per order passes, with the check and the insert done under one lock.
					if (!paid || !CookingOrders.Add(order.Id))
					{
						return;
					}
				}

				// Cooking runs on a pool thread, so the notification handler returns without
				// waiting for it.
				Task.Run(() =>
				{
					try
					{
						order.DoCooking(PluginContext.Operations);
						order.DoKitchenScreenCooking(PluginContext.Operations);
					}
					catch (Exception e)
					{
						lock (CookingOrders)
						{
							// Removing the id lets the order's next change event try cooking
							// again.
							CookingOrders.Remove(order.Id);
						}

						Log.Error(e, e.Message);
					}
				});
			}
			catch (Exception e)
			{
				Log.Error(e, e.Message);
			}
		}

		private static bool IsPaymentType(Resto.Front.Api.Data.Payments.IPaymentItem item, string name)
		{
			return string.Equals(item.Type.Name, name, StringComparison.OrdinalIgnoreCase);
		}
	}
}
