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
		return PluginContext.Operations.GetOrderById(order?.Id ?? Guid.Empty);
	}

	public static Resto.Front.Api.Data.Orders.IOrder SetDeliveryProblem(this Resto.Front.Api.Data.Orders.IOrder order, IOperationService operationService, string comment)
	{
		Policy.HandleResult<bool>(item => !item).WaitAndRetry(120, item => TimeSpan.FromSeconds(2.0), (restResponse, timeSpan, retryNumber, context) =>
		{
		}).Execute(delegate
		{
			try
			{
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
		var kitchenOrder = operationService.GetKitchenOrders().FirstOrDefault(item => item.BaseOrderId.Equals(order.Id));
		if (kitchenOrder != null)
		{
			var list = kitchenOrder.Items.SelectMany(delegate(Resto.Front.Api.Data.Kitchen.IKitchenOrderCookingItem item)
			{
				if (!(item is Resto.Front.Api.Data.Kitchen.IKitchenOrderProductItem kitchenOrderProductItem))
				{
					if (!(item is Resto.Front.Api.Data.Kitchen.IKitchenOrderCompoundItem kitchenOrderItem))
					{
						throw new NotSupportedException();
					}
					return (kitchenOrderItem.CommonModifiers ?? new List<Resto.Front.Api.Data.Kitchen.IKitchenOrderModifierItem>()).Concat(kitchenOrderItem.PrimaryComponent?.Modifiers ?? new List<Resto.Front.Api.Data.Kitchen.IKitchenOrderModifierItem>())
						.Concat(kitchenOrderItem.SecondaryComponent?.Modifiers ?? new List<Resto.Front.Api.Data.Kitchen.IKitchenOrderModifierItem>());
				}
				return kitchenOrderProductItem.Modifiers;
			}).Where(item => item.IsSeparate).Where(item => !item.Deleted)
				.Where(item => item.ProcessingStatus <= Resto.Front.Api.Data.Kitchen.KitchenOrderItemProcessingStatus.Idle)
				.ToList();
			var list2 = kitchenOrder.Items.Where(item => !item.Deleted).Where(item => item.ProcessingStatus <= Resto.Front.Api.Data.Kitchen.KitchenOrderItemProcessingStatus.Idle).ToList();
			if (list2.Any())
			{
				Thread.Sleep(TimeSpan.FromSeconds(2.0));
				operationService.ChangeKitchenOrderItemsProcessingStatus(kitchenOrder, list2, list, Resto.Front.Api.Data.Kitchen.KitchenOrderItemProcessingStatus.Processing1);
				Log.Information("Заказ {OrderNum}:{OrderId} отправлен на кухонный экран.", order.Number, order.Id);
			}
		}
	}

	public static List<IOrderCookingItem> GetUnprintedItems(this Resto.Front.Api.Data.Orders.IOrder order)
	{
		order = order.GetCurrentVersion();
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
		var list = order.GetUnprintedItems();
		if (list.Any())
		{
			try
			{
				operationService.PrintOrderItems(credentials, order, list);
			}
			catch (Resto.Front.Api.Exceptions.EntityNotFoundException)
			{
				list = order.GetUnprintedItems();
				operationService.PrintOrderItems(credentials, order, list);
			}
		}
		order = order.GetCurrentVersion();
		var list2 = (from item in order.Items.OfType<IOrderCookingItem>()
			where item.PrintTime.HasValue
			select item).Where(item => !item.CookingStartTime.HasValue).Where(item => item.Status <= OrderItemStatus.PrintedNotCooking)
			.Where(item => !item.Deleted)
			.ToList();
		if (list2.Any())
		{
			order = order.GetCurrentVersion();
			operationService.StartProductsCooking(credentials, order, list2);
			Log.Information("Заказ {OrderNum}:{OrderId} переведен в готовку.", order.Number, order.Id);
		}
	}
}
