using UnityEngine;

/// <summary>
/// Base of the screen views. StateControl is the AppStateControl that drives the flow: the one set
/// in the inspector, else the one in the scene.
/// </summary>
public class ViewBase : MonoBehaviour
{
    [SerializeField]
    private AppStateControl stateControl;

    protected AppStateControl StateControl
    {
        get
        {
            if (stateControl == null)
            {
                stateControl = FindObjectOfType<AppStateControl>();
            }
            return stateControl;
        }
    }
}
