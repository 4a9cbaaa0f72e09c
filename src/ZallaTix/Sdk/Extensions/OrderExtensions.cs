using LazyCache;
using Resto.Front.Api.Data.Orders;

namespace ZallaTix.Sdk.Extensions
{
    public static class OrderExtensions
    {
        /// Сохраняет Email гостя для чека под идентификатором заказа.
        public static void SaveGuestEmail(this IOrder order, string email, IAppCache appCache)
        {
            // Keyed by the order's Guid as text, so readers must use order.Id.ToString() as the
            // key.
            appCache.Add(order.Id.ToString(), email);
        }
    }
}
