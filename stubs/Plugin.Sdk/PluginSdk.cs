// Stand-in for the maker's Plugin.Sdk, which no registry serves: only the members that the plug-in calls.
using System;
using Newtonsoft.Json;
using Serilog;

namespace Plugin.Sdk.Attributes
{
    /// Marks a class that the host creates before it is first needed.
    [AttributeUsage(AttributeTargets.Class)]
    public class PrecreationAttribute : Attribute
    {
    }
}

namespace Plugin.Sdk.Extensions
{
    public static class PluginSdkExtensions
    {
        public static string ToJson(this object value, Formatting formatting)
        {
            return JsonConvert.SerializeObject(value, formatting);
        }

        public static TimeSpan Minutes(this int value)
        {
            return TimeSpan.FromMinutes(value);
        }

        public static TimeSpan Seconds(this int value)
        {
            return TimeSpan.FromSeconds(value);
        }

        /// Помечает события логгера, чтобы они не уходили в Sentry.
        public static ILogger WithoutSentry(this ILogger logger)
        {
            return logger.ForContext("WithoutSentry", true);
        }
    }
}
