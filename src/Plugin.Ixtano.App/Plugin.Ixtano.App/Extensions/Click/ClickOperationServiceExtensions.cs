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
                var paymentType = operationService.GetPaymentTypes()
                    .First(item => operationService.GetPaymentSystemKey(item) == "clickpay");
                return paymentType;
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
                var paymentType = operationService.GetPaymentTypes()
                    .First(item => string.Equals(
                        item.Name, 
                        "Click КЦ", 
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
