/*
 * TPM versions. TPM_MAX follows the last real version and equals 3.
 */
namespace Quavilor.Helper
{
    public enum TPM_VERSION
    {
        TPM_NONE = 0,
        TPM_12,
        TPM_20,
        TPM_MAX,
    }
}
