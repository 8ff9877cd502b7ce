/*
 * Stores bone data as parallel lists. GetBoneIndexFromSnapshot returns a position in names, which
 * selects one bone's entry from each list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bradaza.Tools
{
    class BoneSnapshot
    {
        public List<string> names = new List<string>();
        public List<string> parentNames = new List<string>();
        public List<Vector3> positions = new List<Vector3>();
        public List<Quaternion> rotations = new List<Quaternion>();
        public List<Vector3> localPositions = new List<Vector3>();
        public List<Quaternion> localRotations = new List<Quaternion>();
    }

}
