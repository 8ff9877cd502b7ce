/*
 * Internal contract to set a blendshape value by id and to drive rig targets, with an optional
 * callback and a parent job id that defaults to -1.
 */
namespace Bradaza.Asset
{
    interface IBradazaMorphableInterface
    {
        void DriveBlendshape(string _bsId, float _value);

        void DriveRigTargets(CompoundItem.PostDriveRigTargets callback = null, int parentJobId = -1);
    }
}
