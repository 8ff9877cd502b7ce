/*
 * Contract for objects that expose a settable Bradaza guid, name and instance id.
 */
namespace Bradaza.Asset
{
    public interface IBradazaBaseInterface
    {
        string BradazaGuid { get; set; }
        string BradazaName { get; set; }
        string BradazaInstanceId { get; set; }
    }
}
