/*
 * Per-operation outcomes; the server stub writes SUCCESS or FAIL for each operation.
 */
namespace ZallaTix.Sdk.Enums
{
    public enum Status
    {
        PENDING,
        SUCCESS,
        FAIL
    }
}
