/*
 * Null, empty or whitespace-only scan text throws CancellationOperationException. Any other text
 * is returned without its surrounding spaces, e.g. " abc " gives "abc".
 */
using ZallaTix.Sdk.Exceptions;

namespace ZallaTix.Sdk.Services
{
    public class TransformerProcessor
    {
        /// Превращает отсканированное в токен оплаты.
        public string Process(string result)
        {
            if (string.IsNullOrWhiteSpace(result))
            {
                throw new CancellationOperationException();
            }

            return result.Trim();
        }
    }
}
