/*
 * Turns a front API order into a Click fiscal request. ToFiscalRequest loads the organization,
 * then flattens each non-deleted root item by its type into fiscal items, one per product,
 * component, service or modifier. Each item is checked against the menu client's product data.
 * Money and quantities are sent as integers, with money in hundredths. Validation failures surface
 * as FiscalizationException, and other exceptions are logged and rewrapped with only their
 * message.
 */
using Clients.Ixtano.Models;
using Clients.Click.Models;
using Plugin.Ixtano.App.Exceptions;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.Ixtano.App.Extensions.Click
{
	public static class ClickOrderExtensions
	{
		public static FiscalRequest ToFiscalRequest(this IOrder order,
			string paymentId)
		{   
			// The organization is looked up once per request, and its INN goes into every item's
			// CommissionInfo.
			var organization = PluginContext.OrganizationClient.GetOrganization();
			if (organization is null)
			{
				throw new FiscalizationException("Не удалось найти данные по организации. Проверьте конфигурацию системы Epos.");
			}
			if (string.IsNullOrWhiteSpace(organization.Inn))
			{
				throw new FiscalizationException("Не удалось найти ИНН по организации.");
			}

			// Deleted modifiers map to null and the null filter drops them. Modifier conversion is
			// deferred, so it actually runs here when ToList enumerates.
			var items = order.Items
				.Where(item => !item.Deleted)
				.SelectMany(item => RootItemToFiscalItems(item, organization))
				.Where(item => item != null)
				.ToList();

			// ResultSum is scaled to hundredths and truncated by the int cast, so 12.345 becomes
			// 1234.
			return new FiscalRequest
			{
				Cash = (int)(order.ResultSum * 100),
				PaymentId = paymentId,
				Items = items
			};
		}

		/// <summary>
		/// Builds one item for amount units of a product, where price is per unit and resultSum is
		/// treated as the line total.
		/// </summary>
		private static FiscalItem ProductToFiscalItem(Guid productId,
			decimal price,
			decimal resultSum,
			decimal? taxPercent,
			decimal amount, 
			OrganizationDto organization)
		{
			try
			{
				var product = PluginContext.MenuItemsClient.GetProduct(productId);
				var iikoProduct = PluginContext.Operations.GetProductById(productId);
				// Error messages take the name from the front API product, because the menu
				// client's product may be missing or unnamed.
				if (product is null)
				{
					throw new FiscalizationException($"Не удалось найти данные по товару {iikoProduct.Name}.");
				}
				if (string.IsNullOrWhiteSpace(product.Name))
				{
					product.Name = iikoProduct.Name; 
				}
				if (string.IsNullOrWhiteSpace(product.Ikpu))
				{
					throw new FiscalizationException($"Не удалось найти ИКПУ по товару {iikoProduct.Name}.");
				}
				if (string.IsNullOrWhiteSpace(product.Units))
				{
					throw new FiscalizationException($"Не удалось найти код единицы измерения по товару {iikoProduct.Name}.");
				}
				if (string.IsNullOrWhiteSpace(product.PackageCode))
				{
					throw new FiscalizationException($"Не удалось найти код упаковки по товару {iikoProduct.Name}.");
				}
				var taxPercentInt = taxPercent.HasValue ? taxPercent.Value.TryToInt32Parse() : 0;
				// Per-unit discount in hundredths: price 10, resultSum 18 and amount 2 give (10 -
				// 18/2) * 100 = 100. An amount of zero throws on the division and ends up as
				// FiscalizationException below.
				var discount = ((price - resultSum / amount) * 100).TryToUlongParse();
				// Price is scaled only after the discount line, which needs the unscaled price.
				price *= 100;

				// Vat is resultSum at taxPercent in hundredths: resultSum 18 at 12 percent gives
				// 18 * 100 * 12 / 100 = 216, that is 2.16.
				return new FiscalItem
				{   
					Discount = discount,
					Name = product.Name,
					Spic = product.Ikpu,
					Units = product.Units.TryToUlongParse(),
					PackageCode = product.PackageCode,
					Price = price.TryToUlongParse(),
					Amount = amount.TryToUlongParse(),
					VatPercent = taxPercentInt,
					Vat = (resultSum * 100 * taxPercentInt / 100).TryToUlongParse(),
					CommissionInfo = new CommissionInfo
					{
						Tin = organization.Inn
					}
				};
			}
			catch(FiscalizationException)
			{
				// Validation errors pass through unchanged, so their messages reach the caller.
				throw;
			}
			catch(Exception ex)
			{
				Log.Error(ex, ex.Message);
				throw new FiscalizationException(ex.Message);
			}
		}

		private static FiscalItem ModifierItemToFiscalItem(IOrderModifierItem item, 
			OrganizationDto organization)
		{
			// Null marks a deleted modifier, and ToFiscalRequest filters it out.
			if (item.Deleted) return null;
			return ProductToFiscalItem(
				item.Product.Id, 
				item.Product.Price,
				item.ResultSum,
				item.Product.TaxPercent,
				item.Amount, 
				organization);
		}

		private static IEnumerable<FiscalItem> ProductItemToFiscalItems(IOrderProductItem productItem, OrganizationDto organization)
		{
			var modifierItems = productItem.AssignedModifiers
				.Select(item => ModifierItemToFiscalItem(item, organization));

			// Union removes duplicates by FiscalItem equality, so results that compare equal are
			// kept once.
			return new List<FiscalItem>
			{
				ProductToFiscalItem(
					productItem.Product.Id,
					productItem.Product.Price,
					productItem.ResultSum,
					productItem.Product.TaxPercent, 
					productItem.Amount,
					organization)
			}.Union(modifierItems).AsEnumerable();
		}

		/// <summary>
		/// Each present component adds its own item plus its modifiers. The item is priced from the
		/// component but counted with the compound item's Amount. CommonModifiers are appended when
		/// not null.
		/// </summary>
		private static IEnumerable<FiscalItem> CompoundItemToFiscalItems(IOrderCompoundItem compoundItem, OrganizationDto organization)
		{
			IEnumerable<FiscalItem> fiscalItems = new List<FiscalItem>();
			if (!(compoundItem.PrimaryComponent is null))
			{
				fiscalItems = fiscalItems.Union(new List<FiscalItem>()
				{
					ProductToFiscalItem(
						compoundItem.PrimaryComponent.Product.Id,
						compoundItem.PrimaryComponent.Price,
						compoundItem.PrimaryComponent.ResultSum,
						compoundItem.PrimaryComponent.Product.TaxPercent,  
						compoundItem.Amount,
						organization)
				}.Union(
				compoundItem.PrimaryComponent.Modifiers.Select(item => ModifierItemToFiscalItem(item, organization))));
			}
			if (!(compoundItem.SecondaryComponent is null))
			{
				fiscalItems = fiscalItems.Union(new List<FiscalItem>()
				{
					ProductToFiscalItem(
						compoundItem.SecondaryComponent.Product.Id, 
						compoundItem.SecondaryComponent.Price,
						compoundItem.SecondaryComponent.ResultSum,
						compoundItem.SecondaryComponent.Product.TaxPercent, 
						compoundItem.Amount,
						organization)
				}.Union(
				compoundItem.SecondaryComponent.Modifiers.Select(item => ModifierItemToFiscalItem(item, organization))));
			}
			if (!(compoundItem.CommonModifiers is null))
			{
				fiscalItems = fiscalItems.Union(compoundItem.CommonModifiers.Select(item => ModifierItemToFiscalItem(item, organization)));
			}
			return fiscalItems;
		}

		private static IEnumerable<FiscalItem> ServiceItemToFiscalItems(IOrderServiceItem serviceItem, OrganizationDto organization)
		{
			// Services are always sent with amount 1, so the discount is price minus resultSum, in
			// hundredths.
			return new List<FiscalItem>
			{
				ProductToFiscalItem(
					serviceItem.Service.Id,
					serviceItem.Service.Price,
					serviceItem.ResultSum,
					serviceItem.Service.TaxPercent,
					1,
					organization)
			}.AsEnumerable();
		}

		private static IEnumerable<FiscalItem> RootItemToFiscalItems(IOrderRootItem orderItem, OrganizationDto organization)
		{
			try
			{
				if (orderItem is IOrderProductItem productItem) return ProductItemToFiscalItems(productItem, organization);
				if (orderItem is IOrderCompoundItem compoundItem) return CompoundItemToFiscalItems(compoundItem, organization);
				if (orderItem is IOrderServiceItem serviceItem) return ServiceItemToFiscalItems(serviceItem, organization);
				// Unknown item types are logged and skipped instead of failing the request.
				Log.Warning("Был обнаружен необработанный наследник IOrderRootItem: {Type}", orderItem.GetType());
				return Enumerable.Empty<FiscalItem>();
			}
			catch (FiscalizationException)
			{
				throw;
			}
			catch (Exception ex)
			{
				Log.Error(ex, ex.Message);
				throw new FiscalizationException(ex.Message);
			}
		}
	}
}
