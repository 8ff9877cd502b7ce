/*
 * Two overloads test compatibility, one against a CompoundItem and one against a guid string.
 */
namespace Bradaza.Asset
{
    public interface IBradazaItemCompatabilityInterface
    {
        bool Compatible(CompoundItem _ci);

        bool Compatible(string _guid);
    }
}
