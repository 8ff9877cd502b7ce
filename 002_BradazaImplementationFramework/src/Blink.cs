/*
 * Drives two blend shapes on the avatar's base-figure mesh together from one public blinkAmount.
 * Start checks the base figure's child meshes for the female mesh id and picks the female or male
 * morph pair to match. It then requests both morphs through SetMorph at value 0, and each job's
 * finally callback records its blend shape index when the job succeeds. Update writes blinkAmount
 * to both shapes only after both indices are known.
 */
using System.Linq;
using UnityEngine;
using Bradaza;
using Bradaza.Asset;

public class Blink : MonoBehaviour
{
    public AvatarItem avatarItem;
    public float blinkAmount;
    private float currentBlinkAmount;
    private string morph2;
    private string morph1;
    private SkinnedMeshRenderer renderer;
    /// <summary>
    /// -1 means the blend shape index is not yet resolved. GetBlendShapeIndex also returns -1 for
    /// an unknown name, and in that case Update stays idle.
    /// </summary>
    int index1 = -1;
    int index2 = -1;
    private string morphMale1 = "5c5e4162-94f2-483b-952c-6631b1873dc0";
    private string morphMale2 = "ad7d61a2-4aee-4d94-a09c-d6231dda2587";
    private string morphFemale1 = "fc13f455-5cf1-4a70-b056-692b08d481fe";
    private string morphFemale2 = "e376645e-a7b5-461c-b196-5d9a38037c20";
    private bool morphsLoaded;

    void Start()
    {
        avatarItem = GetComponent<AvatarItem>();
        var basefigureData = BaseFigure._instance.GetBaseFigurePairData();
        // Takes the first child MeshItem whose guid matches the female mesh id of the first
        // base-figure pair entry. A match selects the female morph pair.
        MeshItem item = avatarItem.BodyManager.BaseFigure.GetComponentsInChildren<MeshItem>().Where(a=>a.BradazaGuid == basefigureData[0].meshIdFemale).FirstOrDefault();
        if (item != null)
        {
            morph1 = morphFemale1;
            morph2 = morphFemale2;
        }
        else
        {
            morph1 = morphMale1;
            morph2 = morphMale2;
            // With no female mesh found, the male morph pair is used and the male mesh is looked
            // up instead.
            item = avatarItem.BodyManager.BaseFigure.GetComponentsInChildren<MeshItem>().Where(a => a.BradazaGuid == basefigureData[0].meshIdMale).FirstOrDefault();
        }
        renderer = item.GetComponent<SkinnedMeshRenderer>();
        
        var job = avatarItem.MorphableManager.SetMorph(morph1, 0, false);
        job.mainThread = true;
        // The index is looked up only from the job's finally callback, and only when the job
        // succeeded. Until then the blend shape is not read by name.
        job.OnJobFinally += (Bradaza.Job a) =>
        {
            if (a.wasSuccess == true)
            {
                if (renderer != null)
                {
                    index1 = renderer.sharedMesh.GetBlendShapeIndex(morph1);
                }
            }
        };
        var job2 = avatarItem.MorphableManager.SetMorph(morph2, 0, false);
        job2.mainThread = true;
        job2.OnJobFinally += (Bradaza.Job a) =>
        {
            if (a.wasSuccess == true)
            {
                if (renderer != null)
                {
                    index2 = renderer.sharedMesh.GetBlendShapeIndex(morph2);
                }
            }
        };
    }

    private void Update() {
        // currentBlinkAmount starts at 0, so a blinkAmount of 0 is not written at first. For
        // example, setting 100 writes 100 to both shapes once; later frames skip until the value
        // changes again.
        if (index1 > -1 && index2 > -1 && currentBlinkAmount != blinkAmount) {
            renderer.SetBlendShapeWeight(index1, blinkAmount);
            renderer.SetBlendShapeWeight(index2, blinkAmount);
            currentBlinkAmount = blinkAmount;
        }
    }
}
