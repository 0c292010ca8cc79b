// Stand-in for iiko Front: a short console example that loads the plugin as iiko Front does (finds the
// IFrontPlugin in the plugin assembly and creates it) on the in-memory host, and takes typed commands.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Resto.Front.Api;

namespace Resto.Front.Host
{
    internal static class Program
    {
        private const string Help = @"Команды:
  menu | types | orders | buttons        меню, типы оплат, заказы, кнопки плагина
  order <№ блюда>...                     заказ в зале, например: order 1 3
  delivery <телефон|-> <№ блюда>...      заказ доставки, например: delivery 998901234567 1 2
  pay <№ заказа> <тип оплаты>            добавить оплату, например: pay 2 Click КЦ
  unpay <№ заказа> <тип оплаты>          удалить оплату этого типа
  paykey <№ заказа> <ключ>               оплатить платёжной системой, например: paykey 1 clickpay
  screen <№ заказа>                      перейти на экран оплаты
  press <№ кнопки>                       нажать кнопку плагина в меню «Дополнения»
  show <№ заказа>                        оплаты, внешние данные, проблема доставки, готовка
  quit                                   выгрузить плагин и выйти";

        private static void Main(string[] args)
        {
            var output = TextWriter.Synchronized(Console.Out);
            var configs = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config");
            var host = FrontHost.CreateExample(configs, output);
            var pluginType = Assembly.LoadFrom(args[0]).GetTypes().First(type => typeof(IFrontPlugin).IsAssignableFrom(type));
            var plugin = host.LoadPlugin(pluginType);
            output.WriteLine($"Плагин {pluginType.FullName} загружен. help — список команд.");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                try
                {
                    Execute(host, line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries), output);
                }
                catch (Exception e)
                {
                    output.WriteLine("Ошибка: " + e.Message);
                }
            }

            plugin.Dispose();
        }

        private static void Execute(FrontHost host, string[] words, TextWriter output)
        {
            if (words.Length == 0)
            {
                return;
            }

            Order Order() => host.Orders[int.Parse(words[1]) - 1];
            PaymentType Type() => host.PaymentTypes.First(type => string.Equals(type.Name, string.Join(" ", words.Skip(2)), StringComparison.OrdinalIgnoreCase));
            switch (words[0])
            {
                case "menu":
                    host.Menu.Select((product, index) => $"{index + 1}. {product.Name} {product.Price}").ToList().ForEach(output.WriteLine);
                    break;
                case "types":
                    host.PaymentTypes.ForEach(type => output.WriteLine(type.Name + (type.SystemKey == null ? "" : $" (ключ {type.SystemKey})")));
                    break;
                case "orders":
                    host.Orders.ForEach(order => output.WriteLine($"№{order.Number} {(order is DeliveryOrder delivery ? "доставка " + delivery.Phone : "зал")}, сумма {order.ResultSum}, оплаты: {string.Join(", ", order.Payments.Select(item => item.Type.Name))}"));
                    break;
                case "buttons":
                    host.Buttons.Select((button, index) => $"{index + 1}. {button.Caption}").ToList().ForEach(output.WriteLine);
                    break;
                case "order":
                case "delivery":
                    var delivery = words[0] == "delivery";
                    var products = words.Skip(delivery ? 2 : 1).Select(number => host.Menu[int.Parse(number) - 1]).ToList();
                    var order = host.CreateOrder(delivery, delivery && words[1] != "-" ? words[1] : null, products);
                    output.WriteLine($"Создан заказ №{order.Number} на сумму {order.ResultSum}.");
                    break;
                case "pay":
                    host.AddPayment(Order(), Type());
                    break;
                case "unpay":
                    host.RemovePayment(Order(), Type());
                    break;
                case "paykey":
                    host.AddPayment(Order(), host.PaymentTypes.First(type => type.SystemKey == words[2]));
                    break;
                case "screen":
                    host.NavigateToPaymentScreen(Order());
                    break;
                case "press":
                    host.PressButton(int.Parse(words[1]) - 1);
                    break;
                case "show":
                    Show(host, Order(), output);
                    break;
                default:
                    output.WriteLine(Help);
                    break;
            }
        }

        private static void Show(FrontHost host, Order order, TextWriter output)
        {
            output.WriteLine($"Заказ №{order.Number}, сумма {order.ResultSum}");
            order.Items.OfType<CookingItem>().ToList().ForEach(item => output.WriteLine($"  {item.Name}: {item.Status}"));
            order.Payments.ToList().ForEach(item => output.WriteLine($"  оплата {item.Type.Name} {item.Sum}"));
            host.PaymentTypes.Select(type => (type.Name, Data: host.ExternalData(order, type.Id.ToString()))).Where(data => data.Data != null).ToList()
                .ForEach(data => output.WriteLine($"  внешние данные {data.Name}: {data.Data}"));
            if (order is DeliveryOrder delivery && delivery.HasProblem)
            {
                output.WriteLine($"  проблема доставки: {delivery.ProblemComment}");
            }

            host.KitchenOrders.Where(kitchen => kitchen.BaseOrderId == order.Id).SelectMany(kitchen => kitchen.Items).Cast<KitchenItem>().ToList()
                .ForEach(item => output.WriteLine($"  кухонный экран: {item.Name} {item.ProcessingStatus}"));
        }
    }
}
