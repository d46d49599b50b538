/*
 * Value kinds with fixed codes 0 to 5, from null to reserved.
 */
namespace AndroidSqliteDAO
{
    /// <summary>
    /// VALUES可用值
    /// </summary>
    public enum VKIND
    {
        VNULL = 0,
        VINT = 1,
        VFLOAT = 2,
        BLOBEX = 3,
        TEXT = 4,
        RESERVED = 5
    }
}
