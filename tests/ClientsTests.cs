using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Clients.Click.Clients;
using Clients.Click.Enums;
using Clients.Click.Models;
using Clients.Ixtano.Clients;
using Clients.Ixtano.Models;
using Clients.PayMe.Clients;
using Clients.PayMe.Enums;
using Clients.PayMe.Extensions;
using Clients.PayMe.Models;
using LazyCache;
using Servers;
using Xunit;

namespace Plugin.Tests
{
    /// <summary>The stand-in servers, started once for the class on free ports of 127.0.0.1.</summary>
    public sealed class StandInFixture : IDisposable
    {
        public StandInFixture()
        {
            Servers = StandInServers.Start(ServerSettings.Load(Find("servers.json")).WithFreePorts(), StandInData.Load(Find("data.json")));
        }

        public StandInServers Servers { get; }

        public void Dispose() => Servers.Dispose();

        // beside the test assembly when the build copied it there, else in stubs/Servers of the checkout
        private static string Find(string file)
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                foreach (var candidate in new[] { Path.Combine(dir.FullName, file), Path.Combine(dir.FullName, "stubs", "Servers", file) })
                {
                    if (File.Exists(candidate)) return candidate;
                }
            }
            throw new FileNotFoundException(file);
        }
    }

    public class ClientsTests : IClassFixture<StandInFixture>
    {
        private readonly StandInServers _servers;

        public ClientsTests(StandInFixture fixture) => _servers = fixture.Servers;

        private MerchantClient Click(string secret = null)
        {
            var s = _servers.Settings.Click;
            return new MerchantClient(new ClickConfig
            {
                Server = _servers.ClickApiUrl, ServiceId = s.ServiceId, MerchantId = s.MerchantId,
                MerchantUserId = s.MerchantUserId, SecretKey = secret ?? s.SecretKey
            }, Serilog.Core.Logger.None, new CachingService());
        }

        private PayMeConfig PayMeConfig(string password = null) => new PayMeConfig
        {
            Server = _servers.PayMeApiUrl,
            CashRegisterId = _servers.Settings.PayMe.CashRegisterId,
            CashRegisterPassword = password ?? _servers.Settings.PayMe.Password
        };

        private IxtanoConfig IxtanoConfig(string token = null) => new IxtanoConfig
        {
            MenuUrl = _servers.MenuUrl, MenuToken = token ?? _servers.Settings.Ixtano.MenuToken,
            OrganizationUrl = _servers.OrganizationsUrl, OrganizationToken = token ?? _servers.Settings.Ixtano.OrganizationToken,
            TerminalId = "1001"
        };

        // the guest opening a payment link
        internal static HttpStatusCode Open(string link)
        {
            try
            {
                using (var response = (HttpWebResponse)WebRequest.Create(link).GetResponse()) return response.StatusCode;
            }
            catch (WebException e) when (e.Response is HttpWebResponse response)
            {
                return response.StatusCode;
            }
        }

        private static ReceiptDetail Detail() => new ReceiptDetail
        {
            ReceiptType = ReceiptType.Prepayment,
            Items = new List<ReceiptItem> { new ReceiptItem { Title = "Плов", Code = "10201001001000001", PackageCode = "1501234", Count = 1, Price = 3500000, VatPercent = 12 } }
        };

        [Fact]
        public void Click_invoice_is_paid_only_when_the_guest_opens_the_sms_link()
        {
            var client = Click();
            var transId = Guid.NewGuid().ToString();

            Assert.True(client.CreateInvoice("998901112233", 35000m, transId));
            Assert.Null(client.GetPaymentStatus(transId));

            var sms = _servers.SmsLines.Single(line => line.Contains(Uri.EscapeDataString(transId)));
            Assert.StartsWith("SMS to 998901112233: ", sms);
            Assert.Equal(HttpStatusCode.OK, Open(sms.Substring(sms.IndexOf(": ", StringComparison.Ordinal) + 2)));

            var status = client.GetPaymentStatus(transId);
            Assert.Equal(PaymentStatus.Confirmed, status.PaymentStatus);
            Assert.Equal(35000m, _servers.Click.Payments.Single(p => p.PaymentId.ToString() == status.PaymentId).Amount);
        }

        [Fact]
        public void Click_reversal_cancels_a_confirmed_payment_once()
        {
            var client = Click();
            var transId = Guid.NewGuid().ToString();
            Assert.Equal(HttpStatusCode.OK, Open(client.GetPayLink(12000m, transId)));
            var paymentId = client.GetPaymentStatus(transId).PaymentId;

            Assert.True(client.PaymentReversal(paymentId));

            Assert.Equal(PaymentStatus.Error, client.GetPaymentStatus(transId).PaymentStatus);
            Assert.False(client.PaymentReversal(paymentId));
        }

        [Fact]
        public void Click_fiscal_submission_is_recorded_with_the_items_sent()
        {
            var client = Click();
            var paymentId = _servers.Click.Pay(Guid.NewGuid().ToString(), 41000m).PaymentId.ToString();
            var item = new FiscalItem
            {
                Name = "Плов", Spic = "10201001001000001", Units = 1502, PackageCode = "1501234", Price = 4100000, Amount = 1,
                VatPercent = 12, Vat = 492000, CommissionInfo = new CommissionInfo { Tin = "301234567" }
            };

            Assert.True(client.PaymentFiscalization(new FiscalRequest { Cash = 4100000, PaymentId = paymentId, Items = new List<FiscalItem> { item } }));

            var submission = _servers.Click.FiscalSubmissions.Single(f => f.PaymentId.ToString() == paymentId);
            Assert.Equal(4100000, submission.ReceivedEcash);
            var sent = submission.Items.Single();
            Assert.Equal("10201001001000001", (string)sent["SPIC"]);
            Assert.Equal(12, (int)sent["VATPercent"]);
            Assert.Equal("301234567", (string)sent["CommissionInfo"]["TIN"]);

            item.Spic = "";
            var other = _servers.Click.Pay(Guid.NewGuid().ToString(), 100m).PaymentId.ToString();
            Assert.False(client.PaymentFiscalization(new FiscalRequest { Cash = 10000, PaymentId = other, Items = new List<FiscalItem> { item } }));
        }

        [Fact]
        public void PayMe_receipt_sent_and_paid_through_its_link_checks_paid()
        {
            var config = PayMeConfig();
            var client = new ReceiptClient(config, Serilog.Core.Logger.None);

            var receipt = client.CreateReceipt(Guid.NewGuid().ToString(), 35000m, Detail())?.Data?.Result?.Receipt;
            Assert.Equal(ReceiptState.Wait, receipt.State);
            Assert.Equal(3500000, _servers.PayMe.Receipts.Single(r => r.Id == receipt.Id).Amount);
            Assert.True(client.SendSmsInvoice(receipt.Id, "998935556677")?.Data?.Result?.Success);
            Assert.Contains($"SMS to 998935556677: {config.GetPayLink(receipt.Id)}", _servers.SmsLines);
            Assert.Equal(ReceiptState.Wait, client.CheckReceipt(receipt.Id).Data.Result.State);

            Assert.Equal(HttpStatusCode.OK, Open(config.GetPayLink(receipt.Id)));

            Assert.Equal(ReceiptState.Paid, client.CheckReceipt(receipt.Id)?.Data?.Result?.State);
        }

        [Fact]
        public void PayMe_cancel_cancels_the_receipt_and_an_unknown_receipt_is_an_error()
        {
            var client = new ReceiptClient(PayMeConfig(), Serilog.Core.Logger.None);
            var id = client.CreateReceipt(Guid.NewGuid().ToString(), 5000m, Detail()).Data.Result.Receipt.Id;

            var cancelled = client.CancelReceipt(id)?.Data?.Result?.Receipt;

            Assert.Equal(id, cancelled.Id);
            Assert.Equal(ReceiptState.Cancel, cancelled.State);
            Assert.Equal(ReceiptState.Cancel, client.CheckReceipt(id).Data.Result.State);
            var unknown = client.CheckReceipt("000000000000000000000000").Data;
            Assert.Null(unknown.Result);
            Assert.NotNull(unknown.Error);
        }

        [Fact]
        public void Ixtano_product_and_the_terminal_organisation_are_found()
        {
            var menu = new MenuItemsClient(IxtanoConfig(), Serilog.Core.Logger.None, new CachingService());
            var organizations = new OrganizationClient(IxtanoConfig(), Serilog.Core.Logger.None, new CachingService());

            var plov = menu.GetProduct(new Guid("11111111-0000-4000-8000-000000000001"));

            Assert.Equal("Плов", plov.Name);
            Assert.Equal(17, plov.Ikpu.Length);
            Assert.Equal("", menu.GetProduct(new Guid("11111111-0000-4000-8000-000000000006")).Ikpu);
            Assert.Null(menu.GetProduct(Guid.NewGuid()));
            Assert.Equal("301234567", organizations.GetOrganization().Inn);
            Assert.True(organizations.GetOrganizations().Count > 1);
        }

        [Fact]
        public void Wrong_credentials_are_refused()
        {
            Assert.False(Click("wrong-secret").CreateInvoice("998901112233", 1000m, Guid.NewGuid().ToString()));

            var payMe = new ReceiptClient(PayMeConfig("wrong-password"), Serilog.Core.Logger.None).CreateReceipt("1", 1000m, Detail());
            Assert.Equal(-32504, payMe.Data.Error.Code);
            Assert.Null(payMe.Data.Result);

            var config = IxtanoConfig("wrong-token");
            Assert.Empty(new MenuItemsClient(config, Serilog.Core.Logger.None, new CachingService()).GetMenuItems());
            Assert.Null(new OrganizationClient(config, Serilog.Core.Logger.None, new CachingService()).GetOrganization());
            Assert.DoesNotContain(_servers.SmsLines, line => line.Contains("amount=1000&"));
        }
    }
}
