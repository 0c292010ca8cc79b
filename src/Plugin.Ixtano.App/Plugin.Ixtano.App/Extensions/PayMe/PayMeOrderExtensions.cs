using Plugin.Ixtano.App.Exceptions;
using Clients.PayMe.Enums;
using Clients.PayMe.Models;
using Plugin.Ixtano.App.Models;
using Resto.Front.Api.Data.Orders;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Plugin.Ixtano.App.Extensions.PayMe
{
    public static class PayMeOrderExtensions
    {
        /// <summary>
        /// Builds the receipt from non-deleted root items, dropping null entries from deleted
        /// modifiers. Any item that cannot be converted throws FiscalizationException, so no
        /// partial receipt is produced.
        /// </summary>
        public static ReceiptDetail ToDetail(this IOrder order, ReceiptType receiptType)
        {
            var receiptItems = new ObservableCollection<ReceiptItem>(
                order.Items
                    .Where(item => !item.Deleted)
                    .SelectMany(RootItemToReceiptItem)
                    .Where(item => item != null));
            return new ReceiptDetail()
            {
                ReceiptType = receiptType,
                Items = receiptItems.ToList()
            };
        }

        /// <summary>
        /// Amounts are in hundredths. Example: price 12.50, amount 2, resultSum 20.00 gives a unit
        /// sum of 10.00, Discount 250, Price 1250 and Count 2. A fractional amount rounds to a
        /// whole count, e.g. 1.6 becomes 2. A zero amount divides by zero and ends as
        /// FiscalizationException.
        /// </summary>
        private static ReceiptItem ProductToReceiptItem(Guid productId, decimal price, decimal resultSum, decimal? taxPercent, decimal amount)
        {
            try
            {
                var product = PluginContext.MenuItemsClient.GetProduct(productId);
                var fullProduct = PluginContext.Operations.GetProductById(productId);
                // The product must exist in the menu client and carry an Ikpu and a package code,
                // otherwise fiscalization stops.
                if (product == null)
                {
                    throw new FiscalizationException($"Не удалось найти данные по товару {fullProduct.Name}.");
                }

                if (string.IsNullOrWhiteSpace(product.Name))
                {
                    // An empty name from the menu client falls back to the front's product name.
                    product.Name = fullProduct.Name;
                }
                if (string.IsNullOrWhiteSpace(product.Ikpu))
                {
                    throw new FiscalizationException($"Не удалось найти ИКПУ по товару {fullProduct.Name}.");
                }
                if (string.IsNullOrWhiteSpace(product.PackageCode))
                {
                    throw new FiscalizationException($"Не удалось найти код упаковки по товару {fullProduct.Name}.");
                }
                // The tax percent is rounded to a whole number, and a missing one counts as 0.
                var itemVatPercent = taxPercent.HasValue ? taxPercent.Value.TryToInt32Parse() : 0;
                var discount = ((price - resultSum / amount) * 100).TryToInt32Parse();
                price *= 100;
                return new ReceiptItem()
                {
                    Discount = discount,
                    Code = product.Ikpu,
                    Count = amount.TryToInt32Parse(),
                    Title = product.Name,
                    PackageCode = product.PackageCode,
                    Price = price.TryToInt32Parse(),
                    VatPercent = itemVatPercent
                };
            }
            catch (FiscalizationException) { throw; }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                throw new FiscalizationException(ex.Message);
            }
        }

        private static ReceiptItem ModifierItemToReceiptItem(IOrderModifierItem item)
        {
            // Deleted modifiers give null, which ToDetail filters out.
            if (item.Deleted)
            {
                return null;
            }
            var product = item.Product;
            return ProductToReceiptItem(
                productId: product.Id, 
                price: product.Price, 
                resultSum: item.ResultSum, 
                taxPercent: product.TaxPercent, 
                amount: item.Amount);
        }

        private static IEnumerable<ReceiptItem> ProductItemToReceiptItem(IOrderProductItem productItem)
        {
            // Select is lazy, so the modifiers are converted only when Union enumerates them, and
            // their errors surface there.
            var modifierItems = productItem.AssignedModifiers.Select(ModifierItemToReceiptItem);
            var receiptItems = new List<ReceiptItem>
            {
                ProductToReceiptItem(
                    productId: productItem.Product.Id,
                    price: productItem.Product.Price,
                    resultSum: productItem.ResultSum,
                    taxPercent: productItem.Product.TaxPercent,
                    amount: productItem.Amount)
            }.Union(modifierItems);

            return receiptItems.AsEnumerable();
        }

        private static IEnumerable<ReceiptItem> CompoundItemToReceiptItem(IOrderCompoundItem compoundItem)
        {
            var result = new List<ReceiptItem>();
            if (compoundItem.PrimaryComponent != null)
            {
                var modifierItems = compoundItem.PrimaryComponent.Modifiers.Select(ModifierItemToReceiptItem);
                // Components use the compound item's Amount, not a per-component amount.
                var receiptItem = ProductToReceiptItem(
                    productId: compoundItem.PrimaryComponent.Product.Id,
                    price: compoundItem.PrimaryComponent.Product.Price,
                    resultSum: compoundItem.PrimaryComponent.ResultSum,
                    taxPercent: compoundItem.PrimaryComponent.Product.TaxPercent,
                    amount: compoundItem.Amount);
                result = result.Append(receiptItem).Union(modifierItems).ToList();
            }

            if (compoundItem.SecondaryComponent != null)
            {
                var modifierItems = compoundItem.SecondaryComponent.Modifiers.Select(ModifierItemToReceiptItem);
                var receiptItem = ProductToReceiptItem(
                    productId: compoundItem.SecondaryComponent.Product.Id,
                    price: compoundItem.SecondaryComponent.Price,
                    resultSum: compoundItem.SecondaryComponent.ResultSum,
                    taxPercent: compoundItem.SecondaryComponent.Product.TaxPercent,
                    amount: compoundItem.Amount);
                result = result.Append(receiptItem).Union(modifierItems).ToList();
            }

            if (compoundItem.CommonModifiers != null)
            {
                var modifierItems = compoundItem.CommonModifiers.Select(ModifierItemToReceiptItem);
                result = result.Union(modifierItems).ToList();
            }

            return result;
        }

        /// <summary>
        /// A service counts as amount 1, so its discount is Price minus ResultSum.
        /// </summary>
        private static IEnumerable<ReceiptItem> ServiceItemToReceiptItem(IOrderServiceItem serviceItem)
        {
            var receiptItems = new List<ReceiptItem>
            {
                ProductToReceiptItem(
                    productId: serviceItem.Service.Id,
                    price: serviceItem.Service.Price,
                    resultSum: serviceItem.ResultSum,
                    taxPercent: serviceItem.Service.TaxPercent,
                    amount: 1)
            };

            return receiptItems.AsEnumerable();
        }

        private static IEnumerable<ReceiptItem> RootItemToReceiptItem(IOrderRootItem orderItem)
        {
            try
            {
                if (orderItem is IOrderProductItem productItem)
                {
                    return ProductItemToReceiptItem(productItem);
                }
                if (orderItem is IOrderCompoundItem compoundItem)
                {
                    return CompoundItemToReceiptItem(compoundItem);
                }
                if (orderItem is IOrderServiceItem serviceItem)
                {
                    return ServiceItemToReceiptItem(serviceItem);
                }

                // Unknown root item types are logged and add nothing to the receipt.
                Log.Warning("Был обнаружен необработанный наследник IOrderRootItem: {Type}", orderItem.GetType());
                return Enumerable.Empty<ReceiptItem>();
            }
            catch (FiscalizationException) { throw; }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                throw new FiscalizationException(ex.Message);
            }
            
        }
    }
}
