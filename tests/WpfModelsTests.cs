/*
 * Tests two view models without a window: a phone keypad that takes up to nine digits and reports
 * them with a country prefix, and a payment wait that calls a check callback repeatedly off the
 * test thread until it reports paid or is canceled. The wait tests sync with that background work
 * through events and timeouts.
 */
using System;
using System.Threading;
using Plugin.Ixtano.App.Wpf.Models;
using Xunit;

namespace Plugin.Tests
{
    /// <summary>The rules of the keypad and waiting screens' models (no window: WPF is absent under Mono).</summary>
    public class WpfModelsTests
    {
        [Fact]
        public void PhoneKeyboard_TakesNineDigitsAndAppliesThemWithCountryCode()
        {
            string applied = null;
            var model = new PhoneKeyboardModel("CLICK", "Введите номер", phone => applied = phone, () => { });

            Assert.True(model.CanApply());
            model.Apply();
            // With no digits, Apply passes an empty string without the prefix.
            Assert.Equal(string.Empty, applied);

            for (var digit = 1; digit <= 9; digit++)
            {
                Assert.True(model.CanAddNumber());
                model.AddNumber(digit);
            }

            Assert.False(model.CanAddNumber());
            model.Apply();
            // Digits 1 to 9 give 123456789, prefixed with 998.
            Assert.Equal("998123456789", applied);

            model.DoBackspace();
            Assert.Equal("12345678", model.Phone);
            // Eight digits cannot be applied, though zero and nine can.
            Assert.False(model.CanApply());

            model.ClearNumber();
            Assert.Equal(string.Empty, model.Phone);
            Assert.False(model.CanDoBackspace());
        }

        [Fact]
        public void WaitPay_CallsOnPaidOnceACheckFindsThePayment()
        {
            var paid = new ManualResetEventSlim();
            var checks = 0;
            // The check fails first and succeeds second, so exactly two checks should run.
            var model = new WaitPayModel("CLICK", "Ожидание оплаты гостя", paid.Set, () => { }, () => Interlocked.Increment(ref checks) >= 2);

            Assert.True(paid.Wait(TimeSpan.FromSeconds(20)));
            Assert.Equal(WaitPayModel.WaitPayResultType.Paid, model.PayResult);
            Assert.Equal(2, checks);
        }

        [Fact]
        public void WaitPay_CancelDuringACheckCallsOnCancelAloneAndStopsWaiting()
        {
            var canceled = new ManualResetEventSlim();
            var checking = new ManualResetEventSlim();
            var paidCalled = false;
            var model = new WaitPayModel("CLICK", "Ожидание оплаты гостя", () => paidCalled = true, canceled.Set, () =>
            {
                checking.Set();
                // The check blocks until onCancel fires and then returns true, so a payment is
                // reported after the cancel.
                return canceled.Wait(TimeSpan.FromSeconds(10));
            });

            Assert.True(checking.Wait(TimeSpan.FromSeconds(10)));
            model.Cancel();

            Assert.True(canceled.Wait(TimeSpan.FromSeconds(10)));
            // The pause leaves time for a late onPaid from that check to show up.
            Thread.Sleep(TimeSpan.FromSeconds(2));
            Assert.Equal(WaitPayModel.WaitPayResultType.Canceled, model.PayResult);
            Assert.False(paidCalled);
        }
    }
}
