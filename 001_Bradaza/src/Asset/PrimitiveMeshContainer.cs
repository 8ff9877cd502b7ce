using Google.Protobuf;
using WelsaDex.Primitives;
using Bradaza.Serialization;
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
namespace Bradaza.Asset
{
    class PrimitiveMeshContainer : Primitive
    {
        PrimitiveMesh primitiveMesh;
        internal class SubmeshData
        {
            public string id;
            public string name;
            public int[] triangles;
        }
        //  Unity data sets
        public Vector3[] vertices = null;
        public Vector3[] normals = null;
        public Vector4[] tangents = null;
        public Color[] colors = null;
        public List<Vector2[]> uvList = null;
        public int[] triangles = null;
        public List<SubmeshData> submeshTriangles = null;
        public PrimitiveRigContainer rigContainer = null;
        public BoneWeight[] boneWeights = null;
        public override string primitiveID
        {
            get { return string.IsNullOrEmpty(primitiveMesh.Id) == true ? System.Guid.Empty.ToString() : primitiveMesh.Id; }
        }

        public override string primitiveName
        {
            get { return primitiveMesh.Name; }
        }

        public override BradazaPrimitiveType primitiveType
        {
            get { return BradazaPrimitiveType.PrimMesh; }
        }

        public PrimitiveMesh MeshData
        {
            get
            {
                return primitiveMesh;
            }
            set
            {
                primitiveMesh = value;
            }
        }

        public override void WriteToFile(string path)
        {
            using (FileStream file = File.Create(path + "/" + primitiveID))
                MeshData.WriteTo(file);
        }

        public override void ReadFromFile(string guid, string path)
        {
            using (FileStream file = File.OpenRead(path + "/" + guid))
                MeshData = PrimitiveMesh.Parser.ParseFrom(file);
        }

        public override bool ReadFromBytes(byte[] data)
        {
            bool succeed = false;
            try
            {
                MeshData = PrimitiveMesh.Parser.ParseFrom(data);
                succeed = true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
            return succeed;
        }

        public override byte[] ProtobufToBytes()
        {
            return primitiveMesh.ToByteArray();
        }

        public void ConvertToUnityData()
        {
            if (MeshData.IsPacked == true)
            {
                UnpackToUnityData();
                if (rigContainer != null)
                {
                    ConvertRigToUnityData();
                }
            }
            else
            {
                vertices = new Vector3[MeshData.Vertices.Count];
                normals = new Vector3[MeshData.Normals.Count];
                tangents = new Vector4[MeshData.Tangents.Count];
                uvList = new List<Vector2[]>();
                triangles = new int[MeshData.Triangles.Count];


                Vector3 v3 = new Vector3();
                Vector4 v4 = new Vector4();

                for (int i = 0; i < vertices.Length; i++)
                {
                    v3 = vertices[i];
                    PrimitiveVector3 mV3 = MeshData.Vertices[i];
                    v3.x = mV3.X;
                    v3.y = mV3.Y;
                    v3.z = mV3.Z;
                    vertices[i] = v3;
                }

                if (MeshData.Normals.Count > 0)
                {
                    for (int i = 0; i < normals.Length; i++)
                    {
                        v3 = normals[i];
                        PrimitiveVector3 mV3 = MeshData.Normals[i];
                        v3.x = mV3.X;
                        v3.y = mV3.Y;
                        v3.z = mV3.Z;
                        normals[i] = v3;
                    }
                }
                else
                {
                    for (int i = 0; i < normals.Length; i++)
                    {
                        normals[i] = Vector3.zero;
                    }
                }

                if (MeshData.Tangents.Count > 0)
                {
                    for (int i = 0; i < tangents.Length; i++)
                    {
                        v4 = tangents[i];
                        PrimitiveVector4 mV4 = MeshData.Tangents[i];
                        v4.x = mV4.X;
                        v4.y = mV4.Y;
                        v4.z = mV4.Z;
                        v4.w = mV4.W;
                        tangents[i] = v4;
                    }
                }
                else
                {
                    for (int i = 0; i < tangents.Length; i++)
                    {
                        v4 = tangents[i];
                        v4.w = 1.0f;
                        tangents[i] = v4;
                    }
                }

                foreach (PrimitiveUV uvs in MeshData.Uvs.Values)
                {
                    if (uvList.Count < 4)
                    {
                        var uv = new Vector2[uvs.UvIndices.Count];
                        for (int j = 0; j < uv.Length; j++)
                        {
                            try
                            {
                                uv[j][0] = (float)uvs.UvCordinates[uvs.UvIndices[j]].X;
                                uv[j][1] = (float)uvs.UvCordinates[uvs.UvIndices[j]].Y;
                            }
                            catch (System.Exception e)
                            {
                                UnityEngine.Debug.Log("Failed to get UV : " + uvs.UvIndices[j]);
                            }
                            
                        }
                        uvList.Add(uv);
                    }
                }

                for (int i = 0; i < triangles.Length; i++) { triangles[i] = MeshData.Triangles[i]; }

                if (rigContainer != null)
                {
                    ConvertRigToUnityData();
                }
            }
        }

        public void UnpackToUnityData()
        {
            PrimitiveMeshBuffer data = MeshData.MeshBuffer;
            byte[] buffer = data.Buffer.ToByteArray();

            CheckMarker(data.Vertices, 12, buffer.Length);
            vertices = new Vector3[data.Vertices.Length];
            var floatData = new float[data.Vertices.Length * 3];
            Buffer.BlockCopy(buffer, (int)data.Vertices.Index, floatData, 0, (int)(data.Vertices.Length * data.Vertices.Stride));
            for (int i = 0; i < vertices.Length; i++)
            {
                Vector3 temp = vertices[i];
                temp.x = floatData[(i * 3)];
                temp.y = floatData[(i * 3) + 1];
                temp.z = floatData[(i * 3) + 2];
                vertices[i] = temp;
            }

            CheckMarker(data.Normals, 12, buffer.Length);
            normals = new Vector3[data.Normals.Length];
            floatData = new float[data.Normals.Length * 3];
            Buffer.BlockCopy(buffer, (int)data.Normals.Index, floatData, 0, (int)(data.Normals.Length * data.Normals.Stride));
            for (int i = 0; i < normals.Length; i++)
            {
                Vector3 temp = normals[i];
                temp.x = floatData[(i * 3)];
                temp.y = floatData[(i * 3) + 1];
                temp.z = floatData[(i * 3) + 2];
                normals[i] = temp;
            }

            CheckMarker(data.Tangents, 16, buffer.Length);
            tangents = new Vector4[data.Tangents.Length];
            floatData = new float[data.Tangents.Length * 4];
            Buffer.BlockCopy(buffer, (int)data.Tangents.Index, floatData, 0, (int)(data.Tangents.Length * data.Tangents.Stride));
            for (int i = 0; i < tangents.Length; i++)
            {
                Vector4 temp = tangents[i];
                temp.x = floatData[(i * 4)];
                temp.y = floatData[(i * 4) + 1];
                temp.z = floatData[(i * 4) + 2];
                temp.w = floatData[(i * 4) + 3];
                tangents[i] = temp;
            }

            CheckMarker(data.Colors, 16, buffer.Length);
            colors = new Color[data.Colors.Length];
            floatData = new float[data.Colors.Length * 4];
            Buffer.BlockCopy(buffer, (int)data.Colors.Index, floatData, 0, (int)(data.Colors.Length * data.Colors.Stride));
            for (int i = 0; i < colors.Length; i++)
            {
                Color temp = colors[i];
                temp.r = floatData[(i * 4)];
                temp.g = floatData[(i * 4) + 1];
                temp.b = floatData[(i * 4) + 2];
                temp.a = floatData[(i * 4) + 3];
                colors[i] = temp;
            }

            CheckMarker(data.SkinIndices, 4, buffer.Length);
            CheckMarker(data.SkinWeights, 4, buffer.Length);
            if ((long)data.SkinWeights.Length < ((long)data.SkinIndices.Length / 4) * 4)
            {
                throw new InvalidDataException("Mesh buffer skin weights do not match skin indices");
            }
            boneWeights = new BoneWeight[data.SkinIndices.Length / 4];
            var boneindices = new int[data.SkinIndices.Length];
            var boneWeightData = new float[data.SkinWeights.Length];
            Buffer.BlockCopy(buffer, (int)data.SkinIndices.Index, boneindices, 0, (int)(data.SkinIndices.Length * data.SkinIndices.Stride));
            Buffer.BlockCopy(buffer, (int)data.SkinWeights.Index, boneWeightData, 0, (int)(data.SkinWeights.Length * data.SkinWeights.Stride));
            for (int i = 0; i < boneWeights.Length; i++)
            {
                BoneWeight temp = boneWeights[i];
                temp.boneIndex0 = boneindices[i * 4];
                temp.boneIndex1 = boneindices[i * 4 + 1];
                temp.boneIndex2 = boneindices[i * 4 + 2];
                temp.boneIndex3 = boneindices[i * 4 + 3];
                temp.weight0 = boneWeightData[i * 4];
                temp.weight1 = boneWeightData[i * 4 + 1];
                temp.weight2 = boneWeightData[i * 4 + 2];
                temp.weight3 = boneWeightData[i * 4 + 3];
                boneWeights[i] = temp;
            }

            submeshTriangles = new List<SubmeshData>(data.SubmeshTriangles.Count);
            for (int i = 0; i < data.SubmeshTriangles.Count; i++)
            {
                submeshTriangles.Add(null);
            }
            foreach (KeyValuePair<int, BufferMarker> submesh in data.SubmeshTriangles)
            {
                SubmeshData sdata = new SubmeshData();
                int subIndex = submesh.Key;
                BufferMarker marker = submesh.Value;
                if (subIndex < 0 || subIndex >= submeshTriangles.Count)
                {
                    throw new InvalidDataException("Mesh buffer submesh index is out of range");
                }
                CheckMarker(marker, 4, buffer.Length);
                // INDICES
                var indices = new int[marker.Length];
                Buffer.BlockCopy(buffer, (int)marker.Index, indices, 0, (int)(marker.Length * marker.Stride));

                sdata.id = marker.Id;
                sdata.name = marker.Name;
                sdata.triangles = indices;
                submeshTriangles[subIndex] = sdata;
            }

            uvList = new List<Vector2[]>(data.Uvs.Count);
            for (int i = 0; i < data.Uvs.Count; i++)
            {
                uvList.Add(null);
            }
            foreach (KeyValuePair<int, BufferMarker> uv in data.Uvs)
            {
                int uvIndex = uv.Key;
                BufferMarker marker = uv.Value;
                if (uvIndex < 0 || uvIndex >= uvList.Count)
                {
                    throw new InvalidDataException("Mesh buffer uv index is out of range");
                }
                CheckMarker(marker, 8, buffer.Length);
                // UVS
                var uvs = new Vector2[marker.Length];
                floatData = new float[marker.Length * 2];
                Buffer.BlockCopy(buffer, (int)marker.Index, floatData, 0, (int)(marker.Length * marker.Stride));
                for (int i = 0; i < uvs.Length; i++)
                {
                    Vector2 temp = uvs[i];
                    temp.x = floatData[(i * 2)];
                    temp.y = floatData[(i * 2) + 1];
                    uvs[i] = temp;
                }

                uvList[uvIndex] = uvs;
            }
        }

        private static void CheckMarker(BufferMarker marker, int elementBytes, int bufferLength)
        {
            long index = (long)marker.Index;
            long length = (long)marker.Length;
            long stride = (long)marker.Stride;
            if (index < 0 || length < 0 || stride < 0 || index > bufferLength || length > bufferLength
                || length * elementBytes > bufferLength - index
                || (length > 0 && stride > elementBytes))
            {
                throw new InvalidDataException("Mesh buffer marker is out of range");
            }
        }

        public void ConvertRigToUnityData()
        {
            if(boneWeights != null) { return; }
            boneWeights = new BoneWeight[vertices.Length];

            Dictionary<string, int> boneIDtoIndex = new Dictionary<string, int>();

            for (int x = 0; x < rigContainer.RigData.BoneList.Count; x++)
            {
                PrimitiveBone pB = rigContainer.RigData.BoneList[x];
                boneIDtoIndex[pB.Id] = x;
            }
            PrimitiveBoneWeight pBW0;
            PrimitiveBoneWeight pBW1;
            PrimitiveBoneWeight pBW2;
            PrimitiveBoneWeight pBW3;
            BoneWeight boneWeight;
            for (int i = 0; i < vertices.Length; i++)
            {
                pBW0 = MeshData.BoneWeights[i * 4];
                pBW1 = MeshData.BoneWeights[i * 4 + 1];
                pBW2 = MeshData.BoneWeights[i * 4 + 2];
                pBW3 = MeshData.BoneWeights[i * 4 + 3];
                boneWeight = boneWeights[i];
                boneWeight.boneIndex0 = boneIDtoIndex[pBW0.BoneId];
                boneWeight.boneIndex1 = boneIDtoIndex[pBW1.BoneId];
                boneWeight.boneIndex2 = boneIDtoIndex[pBW2.BoneId];
                boneWeight.boneIndex3 = boneIDtoIndex[pBW3.BoneId];
                boneWeight.weight0 = (float)pBW0.Weight;
                boneWeight.weight1 = (float)pBW1.Weight;
                boneWeight.weight2 = (float)pBW2.Weight;
                boneWeight.weight3 = (float)pBW3.Weight;
                boneWeights[i] = boneWeight;
            }
        }

        public void ConvertFromUnityData(MeshItem mi, CompoundItem ci)
        {
            PrimitiveMesh mesh = new PrimitiveMesh();
            mesh.Id = mi.BradazaGuid.ToString();
            mesh.IsSkinned = mi.SMR != null;
            mesh.Name = mi.SMR == null ? mi.MF.gameObject.name : mi.SMR.gameObject.name;

            Mesh uMesh = mi.SMR == null ? mi.MF.sharedMesh : mi.SMR.sharedMesh;
            Vector3[] current = uMesh.vertices;
            Vector3[] normals = uMesh.normals;
            Vector4[] tangents = uMesh.tangents;
            Color[] colors = uMesh.colors;

            Vector3 temp = default(Vector3);
            foreach (Vector3 c in current)
            {
                temp = mi.transform.TransformPoint(c);
                mesh.Vertices.Add(new PrimitiveVector3 { X = temp[0], Y = temp[1], Z = temp[2] });
            }

            mesh.Triangles.Add(uMesh.triangles);

            foreach (Vector3 n in normals)
            {
                temp = mi.transform.TransformDirection(n);
                mesh.Normals.Add(new PrimitiveVector3 { X = temp[0], Y = temp[1], Z = temp[2] });
            }

            Vector3 temp2 = default(Vector3);
            foreach (Vector4 t in tangents)
            {
                temp2 = mi.transform.TransformDirection(t);
                mesh.Tangents.Add(new PrimitiveVector4 { X = temp2[0], Y = temp2[1], Z = temp2[2], W = t[3] });
            }

            foreach (Color c in colors)
            {
                int r = (int)(c.r * 255);
                int g = (int)(c.g * 255);
                int b = (int)(c.b * 255);
                int a = (int)(c.a * 255);
                mesh.VertexColors.Add(r);
                mesh.VertexColors.Add(g);
                mesh.VertexColors.Add(b);
                mesh.VertexColors.Add(a);
            }

            UnityEngine.Debug.Log(mi);
            foreach (SubmeshMapRecord s in mi.SubmeshMap)
            {

                PrimitiveSubmesh submesh = new PrimitiveSubmesh();
                int[] triangles = uMesh.GetTriangles(s.Slot);
                submesh.Id = s.GUID;
                submesh.Name = s.Name;
                submesh.Topology = Topology.Triangles;
                for (int i = 0; i < triangles.Length; i++)
                {
                    submesh.Indices.Add(triangles[i]);
                }
                UnityEngine.Debug.Log("Packing submesh id: " + submesh.Id);
                mesh.Submeshes.Add(submesh.Id, submesh);
                // Encode quad data
                MeshTopology uTopology = uMesh.GetTopology(s.Slot);
                if (uTopology == MeshTopology.Quads)
                {
                    UnityEngine.Debug.Log("Discovered quad data, capturing as quad submesh now");
                    int[] quads = uMesh.GetIndices(s.Slot);
                    PrimitiveSubmesh quadSubmesh = new PrimitiveSubmesh();
                    quadSubmesh.Id = s.GUID;
                    quadSubmesh.Name = s.Name;
                    quadSubmesh.Topology = Topology.Quads;
                    quadSubmesh.Indices.AddRange(quads);
                    mesh.SubmeshesQuads.Add(quadSubmesh.Id, quadSubmesh);
                    mesh.Quads.AddRange(quads);
                }
            }

            if (uMesh.uv.Length > 0)
            {
                mesh.Uvs.Add("1", SerializeUVToPrimitive(uMesh.uv));
            }
            if (uMesh.uv2.Length > 0)
            {
                mesh.Uvs.Add("2", SerializeUVToPrimitive(uMesh.uv2));
            }
            if (uMesh.uv3.Length > 0)
            {
                mesh.Uvs.Add("3", SerializeUVToPrimitive(uMesh.uv3));
            }
            if (uMesh.uv4.Length > 0)
            {
                mesh.Uvs.Add("4", SerializeUVToPrimitive(uMesh.uv4));
            }

            if (mesh.IsSkinned)
            {
                if(string.IsNullOrEmpty(mi.RigGuid)) mi.DiscoverRig();
                if (string.IsNullOrEmpty(mi.RigGuid))
                {
                    if (mi.SMR != null)
                    {
                        UnityEngine.Debug.LogError("No rig guid set for mesh, rig must not have been discovered properly");
                        throw new System.Exception("Missing rig guid in mesh");
                    }
                }
                else
                {
                    mesh.Rig = mi.RigGuid;
                    List<PrimitiveBoneWeight> bWeights = new List<PrimitiveBoneWeight>();
                    RigItem rig = ci.Rigs.Get(mi.RigGuid) as RigItem;
                    if (rig == null)
                    {
#if UNITY_EDITOR
                        MessageModal.ModalError("Were missing the rig for mesh \"" + mi.name + "\" in host \"" + ci.name
                            + "\", mesh attempting to grab index 0, did you lose the guid? Msg devs if so", Color.red);
#endif
                        rig = ci.Rigs.GetItemAtIndex<RigItem>(0);

                    }
                    if (rig == null)
                    {
                        UnityEngine.Debug.LogError("Unable to locate rig for mesh: " + mi.name + " compound: " + ci.name
                            + " rig count: " + ci.Rigs.Count);
                    }
                    bool edgeCase = false;
                    if(mi.RigGuid != rig.BradazaGuid)
                    {
                        edgeCase = true;
                    }
                    for (int i = 0; i < mesh.Vertices.Count; i++)
                    {
                        BoneWeight boneWeight = uMesh.boneWeights[i];
                        PrimitiveBoneWeight[] pBoneWeights = new PrimitiveBoneWeight[4];
                        pBoneWeights[0] = new PrimitiveBoneWeight();
                        pBoneWeights[1] = new PrimitiveBoneWeight();
                        pBoneWeights[2] = new PrimitiveBoneWeight();
                        pBoneWeights[3] = new PrimitiveBoneWeight();
                        if (edgeCase)
                        {
                            pBoneWeights[0].BoneId = rig.Skeleton.Keys[rig.GetIndexByName(mi.SMR.bones[boneWeight.boneIndex0].name)];
                            pBoneWeights[1].BoneId = rig.Skeleton.Keys[rig.GetIndexByName(mi.SMR.bones[boneWeight.boneIndex1].name)];
                            pBoneWeights[2].BoneId = rig.Skeleton.Keys[rig.GetIndexByName(mi.SMR.bones[boneWeight.boneIndex2].name)];
                            pBoneWeights[3].BoneId = rig.Skeleton.Keys[rig.GetIndexByName(mi.SMR.bones[boneWeight.boneIndex3].name)];
                        }
                        else
                        {
                            pBoneWeights[0].BoneId = rig.Skeleton.Keys[rig.GetIndexByTransform(mi.SMR.bones[boneWeight.boneIndex0])];
                            pBoneWeights[1].BoneId = rig.Skeleton.Keys[rig.GetIndexByTransform(mi.SMR.bones[boneWeight.boneIndex1])];
                            pBoneWeights[2].BoneId = rig.Skeleton.Keys[rig.GetIndexByTransform(mi.SMR.bones[boneWeight.boneIndex2])];
                            pBoneWeights[3].BoneId = rig.Skeleton.Keys[rig.GetIndexByTransform(mi.SMR.bones[boneWeight.boneIndex3])];
                        }
                        pBoneWeights[0].Weight = boneWeight.weight0;
                        pBoneWeights[1].Weight = boneWeight.weight1;
                        pBoneWeights[2].Weight = boneWeight.weight2;
                        pBoneWeights[3].Weight = boneWeight.weight3;
                        bWeights.AddRange(pBoneWeights);
                    }
                    mesh.BoneWeights.Add(bWeights);
                }
            }
            mesh = MeshUtilities.PrepareMesh(mesh);

            MeshData = mesh;
        }

        public PrimitiveUV SerializeUVToPrimitive(Vector2[] _invec)
        {
            PrimitiveUV _outvec = new PrimitiveUV();
            var uvDict = new Dictionary<Vector2, int>();
            int count = 0;
            for (int i = 0; i < _invec.Length; i++)
            {
                int value = -1;
                if (!uvDict.TryGetValue(_invec[i], out value))
                {
                    uvDict.Add(_invec[i], count);
                    _outvec.UvIndices.Add(count);
                    _outvec.UvCordinates.Add(new PrimitiveVector2 { X = _invec[i][0], Y = _invec[i][1] });
                    count++;
                }
                else
                {
                    _outvec.UvIndices.Add(value);
                }
            }
            return _outvec;
        }

        public Mesh CreateMesh()
        {
            ConvertToUnityData();
            Mesh newMesh = new Mesh();
            newMesh.name = "PrimitiveMesh";
            newMesh.vertices = vertices;
            newMesh.normals = normals;
            newMesh.tangents = tangents;
            newMesh.colors = colors;
            if (MeshData.IsPacked == true && submeshTriangles != null)
            {
                newMesh.subMeshCount = submeshTriangles.Count;
                for (int i = 0; i < submeshTriangles.Count; i++)
                {
                    if (submeshTriangles[i] != null && submeshTriangles[i].triangles != null)
                    {
                        newMesh.SetTriangles(submeshTriangles[i].triangles, i);
                    }
                }
            }
            else
            {
                newMesh.triangles = triangles;
            }

            for (int i = 0; i <= 4; i++)
            {
                if(i+1 > uvList.Count) { break; }
                if (uvList[i] != null && uvList[i].Length > 0)
                {
                    if (i == 0)
                    {
                        newMesh.uv = uvList[i];
                    }
                    else if (i == 1)
                    {
                        newMesh.uv2 = uvList[i];
                    }
                    else if (i == 2)
                    {
                        newMesh.uv3 = uvList[i];
                    }
                    else if (i == 3)
                    {
                        newMesh.uv4 = uvList[i];
                    }
                }
            }
            return newMesh;
        }
    }
}
