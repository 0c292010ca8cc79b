/*
 * Order helpers that always re-read the order by id before acting, because the host's order
 * objects are snapshots. Setting a delivery problem retries while the order is locked in an
 * editor. Cooking first prints the items that are still only added, then starts cooking the
 * printed ones. A separate path moves a kitchen-screen order from idle to the first processing
 * status.
 */
using Plugin.Ixtano.App.Exceptions;
using Polly;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Plugin.Ixtano.App.Extensions.Order;

public static class OrderExtensions
{
	public static Resto.Front.Api.Data.Orders.IOrder GetCurrentVersion(this Resto.Front.Api.Data.Orders.IOrder order)
	{
		// A null order is looked up by Guid.Empty.
		return PluginContext.Operations.GetOrderById(order?.Id ?? Guid.Empty);
	}

	public static Resto.Front.Api.Data.Orders.IOrder SetDeliveryProblem(this Resto.Front.Api.Data.Orders.IOrder order, IOperationService operationService, string comment)
	{
		// Retries while the delegate returns false, that is only on EntityAlreadyInUseException,
		// up to 120 times at 2 s intervals, about four minutes in all. The retry callback is
		// empty.
		Policy.HandleResult<bool>(succeeded => !succeeded).WaitAndRetry(120, retryAttempt => TimeSpan.FromSeconds(2.0), (outcome, timeSpan, retryNumber, context) =>
		{
		}).Execute(() =>
		{
			try
			{
				// The captured order is refreshed on every attempt, so the method returns the last
				// version read.
				order = order.GetCurrentVersion();
				operationService.SetDeliveryProblem(comment, order);
				return true;
			}
			catch (Resto.Front.Api.Exceptions.EntityAlreadyInUseException)
			{
				PluginContext.Operations.AddWarningMessage("Заказ был помечен как проблемный, пожалуйста закройте окно редактора, для завершения операции.", TimeSpan.FromSeconds(2.0));
				return false;
			}
			catch (Exception ex)
			{
				Log.Error(ex, ex.Message);
				// Any other error is logged and counted as done, which ends the retries.
				return true;
			}
		});
		return order;
	}

	public static void DoKitchenScreenCooking(this Resto.Front.Api.Data.Orders.IOrder order, Resto.Front.Api.IOperationService operationService)
	{
		if (order is null)
		{
			throw new ArgumentNullException(nameof(order));
		}
		// Uses the first kitchen order whose BaseOrderId matches; when none exists the method does
		// nothing.
		var kitchenOrder = operationService.GetKitchenOrders().FirstOrDefault(item => item.BaseOrderId.Equals(order.Id));
		if (kitchenOrder != null)
		{
			var modifiers = kitchenOrder.Items.SelectMany(item =>
			{
				if (!(item is Resto.Front.Api.Data.Kitchen.IKitchenOrderProductItem kitchenOrderProductItem))
				{
					if (!(item is Resto.Front.Api.Data.Kitchen.IKitchenOrderCompoundItem kitchenOrderCompoundItem))
					{
						throw new NotSupportedException();
					}
					// Compound items contribute common, primary and secondary modifiers, with
					// missing lists treated as empty; any item type other than product or compound
					// throws NotSupportedException.
					return (kitchenOrderCompoundItem.CommonModifiers ?? new List<Resto.Front.Api.Data.Kitchen.IKitchenOrderModifierItem>()).Concat(kitchenOrderCompoundItem.PrimaryComponent?.Modifiers ?? new List<Resto.Front.Api.Data.Kitchen.IKitchenOrderModifierItem>())
						.Concat(kitchenOrderCompoundItem.SecondaryComponent?.Modifiers ?? new List<Resto.Front.Api.Data.Kitchen.IKitchenOrderModifierItem>());
				}
				return kitchenOrderProductItem.Modifiers;
			}).Where(item => item.IsSeparate).Where(item => !item.Deleted)
				.Where(item => item.ProcessingStatus <= Resto.Front.Api.Data.Kitchen.KitchenOrderItemProcessingStatus.Idle)
				.ToList();
			// Only items that are not deleted and not past Idle are advanced; the modifier list
			// above is filtered the same way and also limited to separate modifiers.
			var items = kitchenOrder.Items.Where(item => !item.Deleted).Where(item => item.ProcessingStatus <= Resto.Front.Api.Data.Kitchen.KitchenOrderItemProcessingStatus.Idle).ToList();
			if (items.Any())
			{
				// Waits 2 s on the calling thread before changing the status to Processing1.
				Thread.Sleep(TimeSpan.FromSeconds(2.0));
				operationService.ChangeKitchenOrderItemsProcessingStatus(kitchenOrder, items, modifiers, Resto.Front.Api.Data.Kitchen.KitchenOrderItemProcessingStatus.Processing1);
				Log.Information("Заказ {OrderNum}:{OrderId} отправлен на кухонный экран.", order.Number, order.Id);
			}
		}
	}

	public static List<IOrderCookingItem> GetUnprintedItems(this Resto.Front.Api.Data.Orders.IOrder order)
	{
		order = order.GetCurrentVersion();
		// Items that are only Added and not deleted are the ones not yet printed.
		return (from item in order.Items.OfType<IOrderCookingItem>()
			where item.Status == OrderItemStatus.Added
			select item).Where(item => !item.Deleted).ToList();
	}

	public static void DoCooking(this Resto.Front.Api.Data.Orders.IOrder order, Resto.Front.Api.IOperationService operationService)
	{
		if (order is null)
		{
			throw new ArgumentNullException(nameof(order));
		}
		var credentials = PluginContext.Credentials;
		var unprintedItems = order.GetUnprintedItems();
		if (unprintedItems.Any())
		{
			try
			{
				operationService.PrintOrderItems(credentials, order, unprintedItems);
			}
			catch (Resto.Front.Api.Exceptions.EntityNotFoundException)
			{
				// On EntityNotFoundException the unprinted list is rebuilt from a fresh read and
				// printing is retried once; a second failure propagates.
				unprintedItems = order.GetUnprintedItems();
				operationService.PrintOrderItems(credentials, order, unprintedItems);
			}
		}
		order = order.GetCurrentVersion();
		// Selects printed items that have no cooking start time, are not deleted and have status
		// at most PrintedNotCooking. For example, an item printed in the block above now
		// qualifies.
		var itemsToCook = (from item in order.Items.OfType<IOrderCookingItem>()
			where item.PrintTime.HasValue
			select item).Where(item => !item.CookingStartTime.HasValue).Where(item => item.Status <= OrderItemStatus.PrintedNotCooking)
			.Where(item => !item.Deleted)
			.ToList();
		if (itemsToCook.Any())
		{
			// Re-reads once more so that StartProductsCooking receives the latest version.
			order = order.GetCurrentVersion();
			operationService.StartProductsCooking(credentials, order, itemsToCook);
			Log.Information("Заказ {OrderNum}:{OrderId} переведен в готовку.", order.Number, order.Id);
		}
	}
}
