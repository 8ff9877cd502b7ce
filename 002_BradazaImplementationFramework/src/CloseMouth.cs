/*
 * Closes the avatar's mouth when it starts. It picks the female or male closed-mouth morph,
 * depending on which base-figure mesh is found under the avatar, and applies it through the morph
 * manager. When that job finishes, it removes the morph and then sets the same-named blend shape
 * directly on the figure's skinned mesh renderer. Both jobs are flagged for the main thread.
 */
using System.Linq;
using Bradaza.Asset;
using UnityEngine;

public class CloseMouth : MonoBehaviour
{
	private string mouthClosedMale = "5954ba11-ab87-4d0c-a8c0-b8ee42499e2c";
	private string mouthClosedFemale = "0e5e86a2-95c4-4351-80d3-19346d903bfa";
	void Start ()
	{
		var avatarItem = GetComponent<AvatarItem>();
		var basefigureData = BaseFigure._instance.GetBaseFigurePairData();
		// The female mesh is searched first; if none matches, the male morph id is chosen and the
		// male mesh is searched instead.
		var mesh = avatarItem.BodyManager.BaseFigure.GetComponentsInChildren<MeshItem>()
			.Where(a => a.BradazaGuid == basefigureData[0].meshIdFemale)
			.FirstOrDefault();

		var closedMorph = string.Empty;
		if ((mesh != null))
		{
			closedMorph = mouthClosedFemale;
		}
		else
		{	
			closedMorph = mouthClosedMale;
			mesh = avatarItem.BodyManager.BaseFigure.GetComponentsInChildren<MeshItem>()
			.Where(a => a.BradazaGuid == basefigureData[0].meshIdMale)
			.FirstOrDefault();
		}
		var renderer = mesh.GetComponent<SkinnedMeshRenderer>();
		var job = avatarItem.MorphableManager.SetMorph(closedMorph, 1f);
		job.mainThread = true;
		job.OnJobFinally += (_) =>
		{
			if((avatarItem != null))
			{
				var removeJob = avatarItem.MorphableManager.RemoveMorph(closedMorph);
				removeJob.mainThread = true;
				removeJob.OnJobFinally += (__) =>
				{
					if((renderer != null))
					{
						var index = renderer.sharedMesh.GetBlendShapeIndex(closedMorph);
						// GetBlendShapeIndex returns -1 when the shared mesh has no shape with
						// that name, so the weight is set only when the shape exists; 100 is full
						// weight on Unity's blend shape scale.
						if(index > -1)
						{
							renderer.SetBlendShapeWeight(index, 100);
						}
					}
				};
			}
		};
	}

	void Update()
	{

	}
}
