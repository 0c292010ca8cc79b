/*
 * Finds the payment types that the PayMe processors handle in the operation service's list. The
 * regular type is matched by payment system key, and the call-center type by name, ignoring case.
 * Any failure, including having no match, is logged and turned into null, so callers must check
 * the result.
 */
using Plugin.Ixtano.App.Processors.PayMe;
using Resto.Front.Api;
using Resto.Front.Api.Data.Payments;
using Serilog;
using System;
using System.Linq;

namespace Plugin.Ixtano.App.Extensions.PayMe
{
    public static class PayMeOperationServiceExtensions
    {
        public static IPaymentType GetPayMePaymentType(this IOperationService operationService)
        {
            try
            {
                return operationService.GetPaymentTypes()
                    .First(item => operationService.GetPaymentSystemKey(item) == PayMePaymentProcessor.PaymentKey);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Не удалось получить тип оплаты: {ErrorMessage}", ex.Message);
                return null;
            }
        }

        public static IPaymentType GetPayMeCallCenterPaymentType(this IOperationService operationService)
        {
            try
            {
                // Types whose names differ from the processor's name only in case still match, and
                // the first one listed wins.
                return operationService.GetPaymentTypes()
                    .First(item => string.Equals(
                        item.Name, 
                        PayMeCallCenterPaymentProcessor.PaymentName, 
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
