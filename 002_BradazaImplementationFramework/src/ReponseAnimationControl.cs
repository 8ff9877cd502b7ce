using BradazaImplementationFramework;
using UnityEngine;

public class ReponseAnimationControl : MonoBehaviour
{

   

    protected static string IdleString = "Idle";
    public static string HeadwearString = "Headwear";
    public static string TopString = "Top";
    public static string ArmwearString = "Armwear";
    public static string BottomString = "Bottom"; 
    public static string FootwearString = "Footwear"; 

    public static Animator ResponseAnimator;
    


   
    /// <summary>
    /// Faces the desktop avatar spinner (when the desktop controller is in the scene) to 180 degrees
    /// and zeroes its first child's rotation and position.
    /// The triggers go to the static ResponseAnimator, which must be assigned first.
    /// </summary>
    public void RunAnimation(Animator animator, string AnimationString)
    {
        if (BradazaImplementationDesktopUIControl.uiControl != null)
        {
            BradazaImplementationDesktopUIControl.uiControl.AvatarSpinner.transform.localEulerAngles = new Vector3(0, 180, 0);
            BradazaImplementationDesktopUIControl.uiControl.AvatarSpinner.transform.GetChild(0).localEulerAngles = new Vector3(0, 0, 0);
            BradazaImplementationDesktopUIControl.uiControl.AvatarSpinner.transform.GetChild(0).localPosition = new Vector3(0, 0, 0);
        }

        // Only layer 0 is checked. Outside Idle, both the Idle and the reaction triggers are set,
        // and a trigger stays set until a transition consumes it.
        if (ResponseAnimator.GetCurrentAnimatorStateInfo(0).IsName(IdleString))
        {
            ResponseAnimator.SetTrigger(AnimationString);
        }
        else
        {
            ResponseAnimator.SetTrigger(IdleString);
            ResponseAnimator.SetTrigger(AnimationString);
        }
  
    }
}
