/*
 * Stores and reads typed data attached to an order under a string key, as JSON inside an
 * OrderExternalData wrapper. SetExternalData writes one value through a new edit session on the
 * latest order version. GetExternalData reads it back through the plugin's global operations.
 * TrySetExternalData retries the write while the order is locked, and on a remoting failure it
 * switches to the plugin's own operation service. As a last step it tries editing the current
 * order.
 */
using Newtonsoft.Json;
using Plugin.Ixtano.App.Models;
using Polly;
using Resto.Front.Api;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Data.Orders;
using Serilog;
using System.Runtime.Remoting;
using System;
namespace Plugin.Ixtano.App.Extensions.Order
{
    public static class OrderExternalDataExtensions
    {
        /// <summary>
        /// A null order is returned without writing; the result is always the order passed in, so
        /// it does not show whether the write succeeded.
        /// </summary>
        public static IOrder TrySetExternalData<T>(this IOrder order,  string key, T data, IOperationService operationService)
        {
            if (order == null)
            {
                return order;
            }
            OrderExternalData<T> externalData = null;
            try
            {
                // Polly retries only EntityAlreadyInUseException, up to 20 more times at fixed
                // 5-second intervals, so a locked order can block the caller for about 100 seconds
                // before the last exception reaches the catches below.
                Policy
                    .Handle<EntityAlreadyInUseException>()
                    .WaitAndRetry(20, retryAttempt => TimeSpan.FromSeconds(5),
                    (ex, timeSpan, retryNumber, context) =>
                    {
                        Log.Information("Set external data failed. ErrorType={ErrorType}. ErrorMessage={ErrorMessage}. Waiting {TimeSpan} before retrying. Attempt number {RetryNumber}.",
                            ex.GetType(), ex.Message, timeSpan, retryNumber);
                    })
                    .Execute(() => 
                    {
                        externalData = order.SetExternalData(key, data, operationService);
                    });
            }
            catch (RemotingException)
            {
                // A remoting failure repeats the same retried write, but through
                // PluginContext.Operations instead of the service the caller passed.
                try
                {
                    Policy
                        .Handle<EntityAlreadyInUseException>()
                        .WaitAndRetry(20, retryAttempt => TimeSpan.FromSeconds(5),
                        (ex, timeSpan, retryNumber, context) =>
                        {
                            Log.Information("Set external data failed. ErrorType={ErrorType}. ErrorMessage={ErrorMessage}. Waiting {TimeSpan} before retrying. Attempt number {RetryNumber}.",
                                ex.GetType(), ex.Message, timeSpan, retryNumber);
                        })
                        .Execute(() =>
                        {
                            externalData = order.SetExternalData(key, data, PluginContext.Operations);
                        });
                }
                catch (EntityAlreadyInUseException)
                {
                    // When the order stays locked after every retry, one more write is made inside
                    // TryEditCurrentOrder, using the operation service it supplies as current.os.
                    try
                    {
                        PluginContext.Operations.TryEditCurrentOrder(current =>
                        {
                            externalData = order.SetExternalData(key, data, current.os);
                        });
                    }
                    catch (NotSupportedException ex)
                    {
                        // NotSupportedException is logged at information level and swallowed, so
                        // the method returns normally without the data stored; any other failure
                        // is rethrown.
                        Log.Information("External data not set to order {OrderNum}:{OrderId} key:{Key} data:{@Data}: {ErrorMessage}", order.Number, order.Id, key, externalData, ex.Message);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "External data not set to order {OrderNum}:{OrderId} key:{Key} data:{@Data}: {ErrorMessage}", order.Number, order.Id, key, externalData, ex.Message);
                        
                        throw;
                    }
                }
            }
            catch (EntityAlreadyInUseException)
            {
                // Same last attempt as in the remoting branch, for a lock that outlasted the
                // retries on the caller's service.
                try
                {
                    PluginContext.Operations.TryEditCurrentOrder(current =>
                    {
                        externalData = order.SetExternalData(key, data, current.os);
                    });
                }
                catch (NotSupportedException ex)
                {
                    Log.Information("External data not set to order {OrderNum}:{OrderId} key:{Key} data:{@Data}: {ErrorMessage}", order.Number, order.Id, key, externalData, ex.Message);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "External data not set to order {OrderNum}:{OrderId} key:{Key} data:{@Data}: {ErrorMessage}", order.Number, order.Id, key, externalData, ex.Message);
                    
                    throw;
                }
            }
            catch (Exception ex)
            {
                // Any other failure of the first write, including exceptions Polly does not retry,
                // is logged and rethrown.
                Log.Error(ex, "External data not set to order {OrderNum}:{OrderId} key:{Key} data:{@Data}: {ErrorMessage}", order.Number, order.Id, key, externalData, ex.Message);
                
                throw;
            }
            
            return order;
        }


        public static OrderExternalData<T> SetExternalData<T>(this IOrder order, string key, T data, IOperationService operationService)
        {
            if (order == null)
            {
                return null;
            }
            
            // The edit targets the order's current version rather than the possibly older object
            // passed in.
            order = order.GetCurrentVersion();
            var externalData = new OrderExternalData<T>{Data = data};
            // The wrapper, not the bare value, is serialized without indentation, and
            // GetExternalData expects this same wrapper shape.
            var externalDataJson = externalData.ToJson(Formatting.None);

            var editSession = operationService.CreateEditSession();
            editSession.AddOrderExternalData(key, externalDataJson, true, order);
            editSession.SubmitChanges(operationService);
            
            Log.Information("Set external data to order {OrderNum}:{OrderId} key:{Key} data:{@Data}", 
                order.Number, order.Id, key, externalData);
            
            return externalData;
        }

        public static T GetExternalData<T>(this IOrder order, string key)
        {
            // A missing key falls back to an empty JSON object instead of handing null to the
            // parser; the lookup always goes through PluginContext.Operations.
            var json = PluginContext.Operations.TryGetOrderExternalDataByKey(order, key) ?? "{}";
            var externalData = json.FromJson<OrderExternalData<T>>();

            return externalData.Data;
        }

    }
}
