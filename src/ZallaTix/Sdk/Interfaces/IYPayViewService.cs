namespace ZallaTix.Sdk.Interfaces
{
    /// <summary>
    /// YPayViewService blocks the caller until its window closes.
    /// </summary>
    public interface IYPayViewService
    {
        /// Отсканированный QR-код гостя или null, если кассир отменил сканирование.
        string ShowScanRequestHandlingView();
    }
}
