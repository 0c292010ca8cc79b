/*
 * Base for the processors of one payment system. It watches delivery-order changes and navigation
 * to the payment screen, and turns them into per-payment added and deleted callbacks. _handedOn
 * records, by payment-item id, the payments already handed to the subclass, and each order event
 * is compared against it. New items go to OnPaymentAdded, with the view manager when the event
 * came from the payment screen. Items the map still holds for this order but the order no longer
 * lists go to OnPaymentDeleted. Dispose ends both subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.Ixtano.App.Processors.Base
{
    internal abstract class CallCenterPaymentProcessorBase : IDisposable
    {
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        /// <summary>
        /// Maps a payment-item id to its owning order and payment type. The type is kept so a
        /// deletion can still be reported after the item has left the order.
        /// </summary>
        private readonly Dictionary<Guid, (Guid OrderId, IPaymentType Type)> _handedOn = new Dictionary<Guid, (Guid OrderId, IPaymentType Type)>();

        protected CallCenterPaymentProcessorBase()
        {
            // Delivery-order changes carry no view manager, so null selects the OnPaymentAdded
            // overload without one.
            _subscriptions.Add(PluginContext.Notifications.DeliveryOrderChanged.Subscribe(args => OnOrderChanged(args.Entity, null)));
            _subscriptions.Add(PluginContext.Notifications.NavigatingToPaymentScreen.Subscribe(args => OnOrderChanged(args.order, args.vm)));
        }

        public abstract string PaymentSystemName { get; }

        public abstract void OnPaymentAdded(IOrder order, IPaymentItem paymentItem);

        public abstract void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IViewManager viewManager);

        public abstract void OnPaymentDeleted(IOrder order, IPaymentType paymentType);

        private void OnOrderChanged(IOrder order, IViewManager viewManager)
        {
            try
            {
                // Only payments whose type name equals PaymentSystemName, ignoring case, belong to
                // this processor.
                var items = order.Payments.Where(item => string.Equals(item.Type.Name, PaymentSystemName, StringComparison.OrdinalIgnoreCase)).ToList();
                List<IPaymentItem> added;
                List<IPaymentType> deleted;
                // The lock makes checking and recording one step, so an item seen by two events at
                // once is handed on once; the callbacks themselves run outside the lock.
                lock (_handedOn)
                {
                    added = items.Where(item => !_handedOn.ContainsKey(item.Id)).ToList();
                    added.ForEach(item => _handedOn[item.Id] = (order.Id, item.Type));
                    // Example: the map holds items A and B for this order and the order now lists
                    // only B, so A is reported deleted and removed from the map. Entries of other
                    // orders are not touched.
                    var deletedIds = _handedOn.Where(pair => pair.Value.OrderId == order.Id && items.All(item => item.Id != pair.Key)).Select(pair => pair.Key).ToList();
                    deleted = deletedIds.Select(id => _handedOn[id].Type).ToList();
                    deletedIds.ForEach(id => _handedOn.Remove(id));
                }

                foreach (var item in added)
                {
                    if (viewManager == null)
                    {
                        OnPaymentAdded(order, item);
                    }
                    else
                    {
                        OnPaymentAdded(order, item, viewManager);
                    }
                }

                deleted.ForEach(type => OnPaymentDeleted(order, type));
            }
            catch (Exception e)
            {
                // Any failure is logged, including one thrown from a subclass callback. The
                // remaining items of that event are then skipped, while items already recorded
                // stay in the map and are not offered again.
                Log.Error(e, e.Message);
            }
        }

        public void Dispose()
        {
            _subscriptions.Dispose();
        }
    }
}
