/*
 * Sets everything up in the constructor. It reads the configs directory from
 * PluginContext.Integration, so the host must set that first, as InMemoryFront's constructor does.
 * It then points the global Serilog logger at a file there and loads YPayConfiguration.json,
 * falling back to default settings when the file is absent. Finally it builds the processor with
 * its client, view, cache, transformer and order-data services. Dispose releases the handle that
 * Register returned.
 */
using System;
using System.IO;
using LazyCache;
using Newtonsoft.Json;
using Resto.Front.Api;
using Serilog;
using ZallaTix.Sdk.Models;
using ZallaTix.Sdk.Processors;
using ZallaTix.Sdk.Services;

namespace ZallaTix.Sdk
{
    /// Плагин, который создаёт iikoFront: регистрирует платёжную систему Yandex Pay.
    public class YPayPlugin : IFrontPlugin
    {
        private readonly IDisposable _registration;

        public YPayPlugin()
        {
            var configsDirectory = PluginContext.Integration.GetConfigsDirectoryPath();
            // Replaces Log.Logger for the whole process; YPayClient logs through it.
            Log.Logger = new LoggerConfiguration()
                .WriteTo.File(Path.Combine(configsDirectory, "YPayPlugin.log"))
                .CreateLogger();

            var configurationPath = Path.Combine(configsDirectory, "YPayConfiguration.json");
            var configuration = File.Exists(configurationPath)
                ? JsonConvert.DeserializeObject<YPayConfiguration>(File.ReadAllText(configurationPath))
                : new YPayConfiguration();

            var processor = new YPayPaymentProcessor(Log.Logger, new YPayClient(configuration), new YPayViewService(),
                new CachingService(), new TransformerProcessor(), new YPayService());
            // Kept so that Dispose can undo it; the null check in Dispose leaves a failed
            // construction harmless.
            _registration = processor.Register();
        }

        public void Dispose()
        {
            _registration?.Dispose();
        }
    }
}
