/*
 * Declares ManagementObjectSearcher, an empty internal class in ErpClient.Update with no members.
 */
namespace ErpClient.Update
{
    internal class ManagementObjectSearcher
    {
    }
}
