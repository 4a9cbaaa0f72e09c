using System.Globalization;

namespace ZallaTix.Sdk.Extensions
{
    public static class CultureInfoExtensions
    {
        /// ISO-код валюты региона культуры; без культуры — рубль, единственная валюта Yandex Pay.
        public static string GetCurrencyCode(this CultureInfo cultureInfo)
        {
            // Example: "ru-RU" gives "RUB".
            return cultureInfo == null ? "RUB" : new RegionInfo(cultureInfo.Name).ISOCurrencySymbol;
        }
    }
}
