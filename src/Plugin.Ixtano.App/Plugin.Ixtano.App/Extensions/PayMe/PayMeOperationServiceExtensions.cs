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
                var paymentType = operationService.GetPaymentTypes()
                    .First(item => operationService.GetPaymentSystemKey(item) == "paymepay");
                return paymentType;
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
                var paymentType = operationService.GetPaymentTypes()
                    .First(item => string.Equals(
                        item.Name, 
                        "PayMe КЦ", 
                        StringComparison.OrdinalIgnoreCase));
                return paymentType;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Не удалось получить тип оплаты: {ErrorMessage}", ex.Message);
                return null;
            }
        }
    }
}
