/*
 * Serializable holder for a status code and an avatar-slot count.
 */
using UnityEngine;

[System.Serializable]
public class VRChatSettingsPOCO
{
    public int Status;
    public int AvatarSlots;
}
