/*
 * Wraps a protobuf morphable message as a primitive and turns it into Unity-side data: mesh, rig
 * and material targets inside a MorphableItemData. ConvertToMorphableItemData drives this by
 * queuing one child job per kind of target on MainQueue and returning a parent job that completes
 * after them. The material child first waits on LoadMaterials, which fetches textures and fills a
 * submesh-keyed material table. InjectBlendshape writes one mesh target into a mesh as a new
 * blendshape frame, ExtractBlendshape reads one back, and Decompress expands sparse vertex and
 * normal data in a message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Google.Protobuf;
using Bradaza.Core;
using Bradaza.Serialization;

using WelsaDex.Primitives;

namespace Bradaza.Asset
{
	[Serializable]
	class PrimitiveMorphableContainer : Primitive
	{
		/// <summary>
		/// Material table keyed by submesh ID; LoadMaterials fills it when no other table is
		/// passed.
		/// </summary>
		public SerializableDictionarySMat materials = new SerializableDictionarySMat();
		/// <summary>
		/// Mesh targets converted ahead of time by ConvertMeshDataToUnityData; InjectBlendshape
		/// reads from here before falling back to the message.
		/// </summary>
		protected List<MeshTarget> _meshTargets = new List<MeshTarget>();

		[ProtoSerializable] private PrimitiveMorphable primitiveMorphable = new PrimitiveMorphable();

		public PrimitiveMorphableContainer()
		{
		}

		public override string primitiveID
		{
			get
			{
				return primitiveMorphable.Info.Id;
			}
		}

		public override string primitiveName
		{
			get
			{
				return primitiveMorphable.Info.Name;
			}
		}

		public override BradazaPrimitiveType primitiveType
		{
			get
			{
				return BradazaPrimitiveType.PrimMorphable;
			}
		}

		public override byte[] ProtobufToBytes()
		{
			return primitiveMorphable.ToByteArray();
		}

		public override bool ReadFromBytes(byte[] data)
		{
			bool retVal = false;
			try {
				// On parse failure the previous message is kept and false is returned.
				MorphData = PrimitiveMorphable.Parser.ParseFrom(data);
				retVal = true;
			}
			catch( Exception e ) {
				Debug.LogException(e);
			}

			return retVal;
		}

		/// <summary>
		/// Rebuilds dense vertex and normal lists in place. An empty list with a nonzero count is
		/// first filled with zero vectors, then each sparse entry overwrites its index. For
		/// example, VerticesCount 3 with a sparse entry 1→v gives [0, v, 0]. Sparse entries are
		/// also written over a list that was already dense.
		/// </summary>
		public static void Decompress( PrimitiveMorphable pm )
		{
			foreach( var target in pm.MeshTargets ) {
				if( target.Vertices.Count <= 0 && target.VerticesCount > 0 ) {
					for( int i = 0; i < target.VerticesCount; i++ ) {
						PrimitiveVector3 v = new PrimitiveVector3 {
							X = 0, Y = 0, Z = 0
						};
						target.Vertices.Add( v );
					}
				}
				foreach( var kvp in target.SparseVertices ) {
					target.Vertices[kvp.Key] = kvp.Value;
				}

				if( target.Normals.Count <= 0 && target.NormalsCount > 0 ) {
					for( int i = 0; i < target.NormalsCount; i++ ) {
						PrimitiveVector3 v = new PrimitiveVector3 {
							X = 0, Y = 0, Z = 0
						};
						target.Normals.Add( v );
					}
				}
				foreach( var kvp in target.SparseNormals ) {
					target.Normals[kvp.Key] = kvp.Value;
				}
			}
		}

		public override void ReadFromFile( string guid, string path )
		{
			// The file is named by the GUID inside the directory path; WriteToFile uses the same
			// layout with primitiveID.
			using (var input = File.OpenRead(path + "/" +  guid))
			{
				MorphData = PrimitiveMorphable.Parser.ParseFrom( input );
			}
		}

		public override void WriteToFile( string path )
		{
			using (var output = File.Create(path + "/" + primitiveID))
			{
				MorphData.WriteTo( output );
			}
		}

		/// <summary>
		/// Appends one MeshTarget per message target and tags each with this morphable's ID. The
		/// list is not cleared first, so a repeated call appends the targets again.
		/// </summary>
		public void ConvertMeshDataToUnityData( List<MeshTarget> meshTargets = null )
		{
			if( meshTargets == null )
				meshTargets = this._meshTargets;

			if( primitiveMorphable != null
				&& primitiveMorphable.MeshTargets != null
			) {
				for( int i = 0; i < primitiveMorphable.MeshTargets.Count; i++ ) {
					MeshTarget target = new MeshTarget( primitiveMorphable.MeshTargets[i] );
					target.morphableId = primitiveMorphable.Info.Id;
					meshTargets.Add(target);
				}
			}
		}

		/// <summary>
		/// Builds each RigTarget from the given source target plus the message's rig target and
		/// appends it. The overload below does the same from a PrimitiveRig.
		/// </summary>
		public void ConvertRigDataToUnityData( RigTarget source, List<RigTarget> rigTargets )
		{
			if( primitiveMorphable != null
				&& primitiveMorphable.RigTargets != null
			) {
				for( int i = 0; i < primitiveMorphable.RigTargets.Count; i++ ) {
					RigTarget target = new RigTarget(
						source,
						primitiveMorphable.RigTargets[i]
					);

					rigTargets.Add(target);
				}
			}
		}

		public void ConvertRigDataToUnityData( PrimitiveRig source, List<RigTarget> rigTargets )
		{
			if( primitiveMorphable != null
				&& primitiveMorphable.RigTargets != null
			) {
				for( int i = 0; i < primitiveMorphable.RigTargets.Count; i++ ) {
					RigTarget target = new RigTarget(
						source,
						primitiveMorphable.RigTargets[i]
					);

					rigTargets.Add(target);
				}
			}
		}

		public void ConvertMaterialDataToUnityData( MorphableItemData data )
		{
			if( primitiveMorphable == null
				|| primitiveMorphable.MaterialTargets == null )
				return;

			// Reads data.Materials by submesh ID, so the table must already hold those entries; in
			// ConvertToMorphableItemData, LoadMaterials fills it before this runs.
			for( int i = 0; i < primitiveMorphable.MaterialTargets.Count; i++ ) {
				PrimitiveMaterialTarget pmt = MorphData.MaterialTargets[i];
				MaterialTarget mt = new MaterialTarget();

				mt.meshId = pmt.MeshId;
				mt.submeshId = pmt.SubmeshId;
				mt.materialBlendingFunction = pmt.MaterialBlendingFunction;
				mt.materialBlendingFunctionNormal = pmt.MaterialBlendingFunctionNormal;
				mt.materialTintMode = pmt.MaterialTintMode;
				mt.materialTintUserChoiceDisabled = pmt.MaterialTintUserChoiceDisabled;

				mt.unityMaterial = data.Materials[pmt.SubmeshId];

				data.MaterialTargets.Add(mt);
			}
		}

		internal class ConverMorphableJob : Job
		{
			public MorphableItemData MorphableItemData;
		}

		/// <summary>
		/// Returns the parent job at once; its MorphableItemData is filled by child jobs as they
		/// run, and CompleteAfter ties the parent's completion to those children.
		/// </summary>
		public ConverMorphableJob ConvertToMorphableItemData(RigTarget sourceRigTarget = null, PrimitiveRig primitiveRig = null, bool forProjection = false, int parentJobId = -1)
		{
			MorphableItemData data;
			ConverMorphableJob job = new ConverMorphableJob();
			job.parentId = parentJobId;
			job.name = "PrimitiveMorphableContainer:ConvertToMorphableItemData:" + primitiveID;
			job.functionNoOp = true;

			if ( forProjection )
			{
				// we do not want the materials that are in the projection morph to win,
				// they need to be overridden by the materials that are in the base
				primitiveMorphable.MaterialTargets.Clear();

				// we do not need the RigTargets that are not authored from sourceRigTarget
				primitiveMorphable.RigTargets.Clear();
			}

			/// identify duplicates and remove them
			HashSet<string> fromsubid = new HashSet<string> ();
			// Walking backwards keeps the last target for each mesh-submesh pair. With targets A
			// then B both on mesh m1 submesh 0, B is seen first and kept, then A is removed. The
			// removal edits the message itself.
			for ( int i = primitiveMorphable.MaterialTargets.Count - 1; i >= 0; i-- )
			{
				PrimitiveMaterialTarget pmt = primitiveMorphable.MaterialTargets [i];
				string fromsub = pmt.MeshId + "-" + pmt.SubmeshId;
				if (fromsubid.Contains (fromsub)) 
				{
					Debug.LogWarning ("Your morph has duplicate MaterialTargets, this is a bug in authoring. Morph: " + primitiveID + " => " + primitiveName);
					primitiveMorphable.MaterialTargets.RemoveAt (i);
				} 
				else 
				{
					fromsubid.Add (fromsub);
				}
			}

			data = new MorphableItemData ();
			job.MorphableItemData = data;

			List<Job> dependencies = new List<Job> ();

			// Each child job is created and queued only when its kind of target exists.
			if ( primitiveMorphable.MeshTargets.Count > 0 )
			{
				Job md = new Job ();
				md.parentId = job.id;
				md.name = "ConvertMorphableItemData:MeshTarget:"+primitiveID;
				md.function = (Job inJob) => {
					this.ConvertMeshDataToUnityData ( data.MeshTargets );
					return true;
				};
				dependencies.Add (md);
				MainQueue.Instance.Push (md);
			}

			if (primitiveMorphable.MaterialTargets.Count > 0 )
			{
				Job fetchTextures = new Job ();
				fetchTextures.parentId = job.id;
				// Textures load into data.Materials instead of the container's own table, parented
				// to this child job. DependsOn makes the conversion wait for them.
				Job loadMats = LoadMaterials (data.Materials, fetchTextures.id);

				fetchTextures.name = "ConverMorphableItemData:MaterialTarget:"+primitiveID;
				fetchTextures.function = (Job inJob) => {
					this.ConvertMaterialDataToUnityData ( data );
					return true;
				};
				fetchTextures.DependsOn (loadMats);
				dependencies.Add (fetchTextures);
				MainQueue.Instance.Push (fetchTextures);

			}

			// Rig targets are converted only when a source is given, and sourceRigTarget wins when
			// both are set. With forProjection the rig list was cleared above, so this branch is
			// skipped.
			if (primitiveMorphable.RigTargets.Count > 0 
				&& (sourceRigTarget != null || primitiveRig != null) )
			{
				Job rd = new Job ();
				rd.parentId = job.id;
				rd.name = "ConvertMorphableItemData:RigTarget:"+primitiveID;
				rd.function = (Job inJob) => {
					if( sourceRigTarget != null )
						this.ConvertRigDataToUnityData ( sourceRigTarget, data.RigTargets );
					else
						this.ConvertRigDataToUnityData ( primitiveRig, data.RigTargets );
						
					return true;
				};
				dependencies.Add (rd);
				MainQueue.Instance.Push (rd);
			}

			job.CompleteAfter (dependencies, true);
			MainQueue.Instance.Push (job);

			return job;
		}

		public Job LoadMaterials( SerializableDictionarySMat mats = null, int parentJobId = -1 )
		{
			if (mats == null)
				mats = materials;
			
			// With no material targets, an already successful job is returned and nothing is
			// queued.
			if (MorphData.MaterialTargets.Count <= 0)
			{
				return Job.AlreadySuccessfulJob;
			}

			Job wrapJob = new Job ();
			wrapJob.parentId = parentJobId;
			wrapJob.mainThread = true;
			wrapJob.name = "PrimitiveMorphableContainer:LoadMaterials";
			wrapJob.functionNoOp = true;

			List<Job> jobs = new List<Job> ();

			foreach (var pmt in MorphData.MaterialTargets)
			{
				Job job = MaterialUtils.ExtractPrimitiveMaterialTargetTextures (pmt, wrapJob.id);
				job.name = "PrimitiveMorphableContainer:LoadMaterials:TextureFetch";
				// Runs on the main thread after each fetch. A failed fetch is logged and leaves
				// that submesh without a material. Entries are keyed by submesh ID only, so
				// targets on different meshes with the same submesh ID write the same key.
				job.OnJobDoneMain += (Job inJob) => {
					if (inJob.wasSuccess != true)
					{
						Debug.LogError("Failed to fetch textures for pmt: " + pmt.SubmeshId);
						return;
					}

					Material converted = MaterialUtils.ConvertPrimitiveMaterialToUnityMaterial (pmt.Material);
					mats [pmt.SubmeshId] = converted;
				};
					
				jobs.Add ( job );
			}

			// The wrapper finishes after every texture job, so callers wait on it instead of on
			// the individual fetches.
			wrapJob.CompleteAfter (jobs, true);

			MainQueue.Instance.Push (wrapJob);

			return wrapJob;
		}

		/// <summary>
		/// Returns the new blendshape index. If a shape of that name already exists, it returns
		/// that index and adds nothing. It returns -1 when the target is empty or its vertex count
		/// does not match the mesh.
		/// </summary>
		public int InjectBlendshape( MeshItem mesh, string batch = "", bool driveVertices = true, bool driveNormals = true, bool driveTangents = false )
		{
			int meshIndex = 0;
			// Picks the last message target whose MeshId equals the mesh's GUID; with no match,
			// index 0 is used.
			for( int i = 0; i < primitiveMorphable.MeshTargets.Count; i++ )
			{
				if(primitiveMorphable.MeshTargets[i].MeshId == mesh.BradazaGuid)
					meshIndex = i;
			}
			
			string blendshapeName = primitiveName;
			// A non-empty batch name replaces the morphable's name as the blendshape name.
			if (batch.Length > 0)
				blendshapeName = batch;

			int blendShapeIndex = mesh.GetMeshComponent().GetBlendShapeIndex( blendshapeName );
			if (blendShapeIndex < 0)
			{
				// The new shape is appended, so its index equals the current count: a mesh with 4
				// shapes gets index 4.
				blendShapeIndex = mesh.GetMeshComponent().blendShapeCount;
			}
			else
			{
				Debug.LogWarning("Asked to inject a blendshape when the same blendshape already exists");
				return blendShapeIndex;
			}

			MeshTarget target = null;
			// Uses the pre-converted target when the list is long enough, otherwise converts it
			// from the message on the spot.
			if (_meshTargets.Count > meshIndex) {
				target = _meshTargets [meshIndex];
			} else {
				// this branch is only a fallback, if pre compile of MeshTarget fails
				Debug.LogWarning("PMC.InjectBlendshape your mesh target was not pre converted, converting it now");
				target = new MeshTarget (primitiveMorphable.MeshTargets [meshIndex]);
			}

			if ( target.vertices.Length <= 0 )
			{
				Debug.LogError("Vert count for blendshape is 0, it must not be > 0");
				return -1;
			}

			Vector3[] meshVerts = mesh.GetMeshComponent().vertices;
			Vector3[] meshNormals = mesh.GetMeshComponent().normals;
			Vector4[] meshTangents = mesh.GetMeshComponent().tangents;

			// normal vis
			float normMag = 0.005f;

			bool normalVisEnable = false;
			if( normalVisEnable ) {
				for( int i=0; i<target.normals.Length; i++) {
					Vector3 n = target.normals[i];
					if( n.magnitude > 0 ) {
						Vector3 worldPos = mesh.gameObject.transform.TransformPoint( meshVerts[i] );
						worldPos += target.vertices[i];

						Vector3 newNormalEndPos = meshNormals[i]+n;
						Debug.DrawRay( worldPos, meshNormals[i] * normMag, Color.red, 5.0f );
						Debug.DrawRay( worldPos, newNormalEndPos * normMag, Color.green, 5.0f );
					}

					target.normals [i] = n;
				}
			}

		 	// tangent vis
			bool tangentVisEnable = false;
			if( tangentVisEnable ) {
				for( int i=0; i<target.tangents.Length; i++) {
					Vector3 n = target.tangents[i];
					Vector4 t = meshTangents[i];
					n.x = n.x * t.w;
					n.y = n.y * t.w;
					n.z = n.z * t.w;

					if( n.magnitude > 0 ) {
						Vector3 worldPos = mesh.gameObject.transform.TransformPoint( meshVerts[i] );
						worldPos += target.vertices[i];

						Vector3 newTangentEndPos = new Vector3(meshTangents[i].x, meshTangents[i].y, meshTangents[i].z)+n;
						Debug.DrawRay( worldPos, meshTangents[i] * normMag, Color.red, 5.0f );
						Debug.DrawRay( worldPos, newTangentEndPos * normMag, Color.green, 5.0f );
					}

					target.tangents [i] = n;
				}
			}
			// end normal + tangent vis

			Vector3[] verts = driveVertices ? target.vertices : new Vector3[meshVerts.Length];
			if( !driveVertices ) {
				for( int i=0; i<verts.Length; i++ ) {
					verts[i] = Vector3.zero;
				}
			}

			// Unity needs one delta per mesh vertex, so a size mismatch stops here before
			// AddBlendShapeFrame.
			if(verts.Length != mesh.GetMeshComponent().vertexCount )
			{
				Debug.LogError("Morphable has: " + verts.Length + " but mesh has: " + mesh.GetMeshComponent().vertexCount );
				return -1;
			}

			// Adds a single frame at weight 100. Normals and tangents are passed only when enabled
			// and present, otherwise null.
			mesh.GetMeshComponent().AddBlendShapeFrame(
				blendshapeName, 
				100f, 
				verts, 
				(driveNormals && target.normals.Length>0) ? target.normals : null, 
				(driveTangents && target.tangents.Length>0) ? target.tangents : null
			);

			return blendShapeIndex;
		}

		static public MeshTarget ExtractBlendshape(Mesh mesh, string name)
		{
			int index = mesh.GetBlendShapeIndex (name);
			return ExtractBlendshape (mesh, index);
		}

		/// <summary>
		/// Reads frame 0 of the shape at index into arrays sized to the mesh's vertex count.
		/// </summary>
		static public MeshTarget ExtractBlendshape(Mesh mesh, int index)
		{
			MeshTarget mt = new MeshTarget ();
			int vertCount = mesh.vertexCount;
			Vector3[] verts = new Vector3[vertCount];
			Vector3[] normals = new Vector3[vertCount];
			Vector3[] tangents = new Vector3[vertCount];

			mesh.GetBlendShapeFrameVertices (index, 0,
				verts,
				normals,
				tangents
			);

			mt.vertices = verts;
			mt.normals = normals;
			mt.tangents = tangents;

			return mt;
		}

		public PrimitiveMorphable MorphData { get { return primitiveMorphable; } set { primitiveMorphable = value; } }
		public PrimitiveMorphableInfo Info { get { return primitiveMorphable.Info; } set { primitiveMorphable.Info = value; } }

		/// <summary>
		/// This method goes through an original rig and removes rig targets
		/// that have translation fields that match. This tool was used to find and remove
		/// duplicate authoring that came from imported VRoid materials
		/// </summary>
		/// <param name="originalRig">Original rig.</param>
		public bool PruneRigTargets( PrimitiveRig originalRig )
		{
			bool didModifyData = false;
			Vector3 morphableLoc = Vector3.zero;
			Vector3 originalLoc = Vector3.zero;
			Dictionary<string,int> bone2key = new Dictionary<string, int> ();
			// Maps each bone ID to its index; a repeated ID keeps the last index.
			for( int i=0; i<originalRig.BoneList.Count; i++ )
				bone2key [originalRig.BoneList [i].Id] = i;

			for( int i = MorphData.RigTargets.Count - 1; i >= 0; i-- ) 
			{
				float totalDistance = 0;
				foreach( var kvp in MorphData.RigTargets[i].WorldDelta ) {
					morphableLoc.x = kvp.Value.X;
					morphableLoc.y = kvp.Value.Y;
					morphableLoc.z = kvp.Value.Z;

					int boneIndex;
					if( !bone2key.TryGetValue( kvp.Key, out boneIndex ) )
						continue;

					var bone = originalRig.BoneList [boneIndex];
					Debug.Log ("Counts: " + bone.LocalTranslation.Count + " +> " + bone.Translation.Count);
					// Only the first three Translation components are read, as x, y and z.
					originalLoc.x = (float)bone.Translation [0];
					originalLoc.y = (float)bone.Translation [1];
					originalLoc.z = (float)bone.Translation [2];

					totalDistance += (morphableLoc - originalLoc).magnitude;
				}

				if (totalDistance < 0.1f) {
					didModifyData = true;
					MorphData.RigTargets.RemoveAt (i);
				}
				Debug.Log ("Delta: " + totalDistance);
			}

			return didModifyData;
		}
	}

}
