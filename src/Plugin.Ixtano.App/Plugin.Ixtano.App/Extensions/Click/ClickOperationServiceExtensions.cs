/*
 * Looks up the payment types that the Click processors handle among those the operation service
 * lists. The regular type is matched by its payment system key, and the call-center type by name,
 * ignoring case. Both lookups turn any failure, including no match, into a logged error and a null
 * result, so callers must check for null.
 */
using Plugin.Ixtano.App.Processors.Click;
using Resto.Front.Api;
using Resto.Front.Api.Data.Payments;
using Serilog;
using System;
using System.Linq;

namespace Plugin.Ixtano.App.Extensions.Click
{
    public static class ClickOperationServiceExtensions
    {
        public static IPaymentType GetClickPaymentType(this IOperationService operationService)
        {
            try
            {
                // First throws when no type carries the key, and the catch below then yields null.
                return operationService.GetPaymentTypes()
                    .First(item => operationService.GetPaymentSystemKey(item) == ClickPaymentProcessor.PaymentKey);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Не удалось получить тип оплаты: {ErrorMessage}", ex.Message);
                return null;
            }
        }

        public static IPaymentType GetClickCallCenterPaymentType(this IOperationService operationService)
        {
            try
            {
                return operationService.GetPaymentTypes()
                    .First(item => string.Equals(
                        item.Name, 
                        ClickCallCenterPaymentProcessor.PaymentName, 
                        StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Не удалось получить тип оплаты: {ErrorMessage}", ex.Message);
                return null;
            }
        }
    }
}
