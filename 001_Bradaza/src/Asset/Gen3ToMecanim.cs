/*
 * Supplies a name map from Unity humanoid bone names to the rig's bone names. It is built afresh
 * on every GetMap call, so callers may change the map they receive.
 */
using Bradaza.Serialization;
using WelsaDex.Primitives;

using UnityEngine;

namespace Bradaza.Asset {
	static class Gen3ToMecanim	{
		// simpleized version of: https://docs.unity3d.com/2018.4/Documentation/Manual/Avatar-CountingBones.html
		public static StringStringDict GetMap() {
			// Keys are Unity humanoid bone names, and values are the rig's bone names.
			var map = new Bradaza.Serialization.StringStringDict();
			map.Add("Hips", 		"hip");
			map.Add("Chest", 		"chestLower");
			map.Add("UpperChest", 	"chestUpper");
			map.Add("Head", 		"head");
			map.Add("Hips", 		"hip");
			map.Add("Jaw", 			"lowerJaw");
			map.Add("Neck", 		"neckLower");
			map.Add("Spine", 		"abdomenUpper");
			// Finger segments map by number: Proximal to 1, Intermediate to 2 and Distal to 3, so
			// Left Index Distal becomes lIndex3.
			map.Add("Left Index Distal", "lIndex3");
			map.Add("Left Index Intermediate", "lIndex2");
			map.Add("Left Index Proximal", "lIndex1");
			map.Add("Left Little Distal", "lPinky3");
			map.Add("Left Little Intermediate", "lPinky2");
			map.Add("Left Little Proximal", "lPinky1");
			map.Add("Left Middle Distal", "lMid3");
			map.Add("Left Middle Intermediate", "lMid2");
			map.Add("Left Middle Proximal", "lMid1");
			map.Add("Left Ring Distal", "lRing3");
			map.Add("Left Ring Intermediate", "lRing2");
			map.Add("Left Ring Proximal", "lRing1");
			map.Add("Left Thumb Distal", "lThumb3");
			map.Add("Left Thumb Intermediate", "lThumb2");
			map.Add("Left Thumb Proximal", "lThumb1");

			// Upper and lower arms map to the Bend bones, shoulders to the collar bones and toes
			// to the big toe.
			map.Add("LeftEye", 		"lEye");
			map.Add("LeftFoot", 	"lFoot");
			map.Add("LeftHand", 	"lHand");
			map.Add("LeftLowerArm", "lForearmBend");
			map.Add("LeftLowerLeg", "lShin");
			map.Add("LeftShoulder", "lCollar");
			map.Add("LeftToes", 	"lBigToe");
			map.Add("LeftUpperArm", "lShldrBend");
			map.Add("LeftUpperLeg", "lThighBend");
			// The right side mirrors the left with an r prefix instead of l.
			map.Add("Right Index Distal", "rIndex3");
			map.Add("Right Index Intermediate", "rIndex2");
			map.Add("Right Index Proximal", "rIndex1");
			map.Add("Right Little Distal", "rPinky3");
			map.Add("Right Little Intermediate", "rPinky2");
			map.Add("Right Little Proximal", "rPinky1");
			map.Add("Right Middle Distal", "rMid3");
			map.Add("Right Middle Intermediate", "rMid2");
			map.Add("Right Middle Proximal", "rMid1");
			map.Add("Right Ring Distal", "rRing3");
			map.Add("Right Ring Intermediate", "rRing2");
			map.Add("Right Ring Proximal", "rRing1");
			map.Add("Right Thumb Distal", "rThumb3");
			map.Add("Right Thumb Intermediate", "rThumb2");
			map.Add("Right Thumb Proximal", "rThumb1");
			map.Add("RightEye", 	"rEye");
			map.Add("RightFoot", 	"rFoot");
			map.Add("RightHand", 	"rHand");
			map.Add("RightLowerArm","rForearmBend");
			map.Add("RightLowerLeg","rShin");
			map.Add("RightShoulder","rCollar");
			map.Add("RightToes", 	"rBigToe");
			map.Add("RightUpperArm","rShldrBend");
			map.Add("RightUpperLeg","rThighBend");
			return map;
		}
	}
}
