using System.Collections.Generic;
using System.Linq;
using Clients.PayMe.Enums;
using Plugin.Ixtano.App.Exceptions;
using Plugin.Ixtano.App.Extensions.Click;
using Plugin.Ixtano.App.Extensions.PayMe;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Host;
using Xunit;

namespace Plugin.Tests
{
    [Collection("plugin")]
    public class FiscalTests
    {
        private readonly FrontHost _host;

        public FiscalTests(PluginFixture fixture) => _host = fixture.Host;

        /// <summary>
        /// Menu numbers are 1-based: Menu(1) is index 0 of the host menu.
        /// </summary>
        private Product Menu(int number) => _host.Menu[number - 1];

        // Плов x2 with a discount of 4 500 and cheese, a deleted Самса, Чай/Самса as one compound item, delivery as a service without VAT
        private Order Order() => new Order
        {
            Items = new List<IOrderRootItem>
            {
                new ProductItem
                {
                    // The deleted modifier is Menu(6), the product the last test shows has no
                    // IKPU, yet this order is expected to convert without throwing, so deleted
                    // entries are skipped before any code lookup.
                    Product = Menu(1), Amount = 2, ResultSum = 81000,
                    AssignedModifiers = new List<IOrderModifierItem> { new ModifierItem { Product = Menu(5), ResultSum = 3000 }, new ModifierItem { Product = Menu(6), Deleted = true } }
                },
                new ProductItem { Product = Menu(2), ResultSum = 12000, Deleted = true },
                new CompoundItem
                {
                    PrimaryComponent = new CompoundComponent { Product = Menu(3), Price = 5000, ResultSum = 5000 },
                    SecondaryComponent = new CompoundComponent { Product = Menu(2), Price = 12000, ResultSum = 12000 }
                },
                new ServiceItem { Service = new Product { Id = Menu(4).Id, Price = 10000 }, ResultSum = 10000 }
            }
        };

        [Fact]
        public void Click_fiscal_request_holds_prices_discounts_vat_and_codes_of_every_live_item()
        {
            var request = Order().ToFiscalRequest("p-1");

            Assert.Equal("p-1", request.PaymentId);
            // Cash is 100 times the sum of the live ResultSums: 81000 + 3000 + 5000 + 12000 +
            // 10000 = 111000, giving 11100000; the deleted Самса's 12000 is not counted.
            Assert.Equal(11100000, request.Cash);
            // The compound item yields two entries, primary then secondary component, and the
            // deleted product and modifier yield none.
            Assert.Equal(new[] { "Плов", "Сыр", "Чай", "Самса", "Доставка" }, request.Items.Select(item => item.Name));
            var plov = request.Items[0];
            // Vat is 12 percent of the Плов line's 81000 result sum, 9720, times 100: 972000.
            Assert.Equal((4500000ul, 2ul, 450000ul, 12, 972000ul), (plov.Price, plov.Amount, plov.Discount, plov.VatPercent, plov.Vat));
            Assert.Equal(("10201001001000001", 1502ul, "1501234", "301234567"), (plov.Spic, plov.Units, plov.PackageCode, plov.CommissionInfo.Tin));
            Assert.Equal((1ul, 0, 0ul), (request.Items[4].Amount, request.Items[4].VatPercent, request.Items[4].Vat));
        }

        [Fact]
        public void PayMe_receipt_detail_holds_the_same_items_in_tiyin()
        {
            var detail = Order().ToDetail(ReceiptType.Prepayment);

            Assert.Equal(ReceiptType.Prepayment, detail.ReceiptType);
            Assert.Equal(new[] { "Плов", "Сыр", "Чай", "Самса", "Доставка" }, detail.Items.Select(item => item.Title));
            var plov = detail.Items[0];
            Assert.Equal((4500000, 2, 450000, 12, "10201001001000001", "1501234"), (plov.Price, plov.Count, plov.Discount, plov.VatPercent, plov.Code, plov.PackageCode));
            Assert.Equal((1, 0), (detail.Items[4].Count, detail.Items[4].VatPercent));
        }

        [Fact]
        public void An_item_without_ikpu_stops_both_fiscal_forms()
        {
            var order = new Order { Items = new List<IOrderRootItem> { new ProductItem { Product = Menu(6), ResultSum = 8000 } } };

            // Both forms stop with the same message, which names the product.
            Assert.Equal("Не удалось найти ИКПУ по товару Компот.", Assert.Throws<FiscalizationException>(() => order.ToFiscalRequest("")).Message);
            Assert.Equal("Не удалось найти ИКПУ по товару Компот.", Assert.Throws<FiscalizationException>(() => order.ToDetail(ReceiptType.Prepayment)).Message);
        }
    }
}
