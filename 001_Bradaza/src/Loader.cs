/*
 * Exposes one static entry point per asset kind. Each creates the matching load job, records the
 * caller's parent job id and pushes the job onto the MainQueue singleton. The job is returned at
 * once, so callers track completion on the job while the work runs later from the queue. Each guid
 * overload only wraps the guid in a fresh options object and delegates to the options overload.
 * Avatars can also be loaded from a catalog entry, from preloaded AvatarInfo bytes or by user id.
 * ImportMR builds a plain Job that forwards the import to InterOpQueueManager and completes from
 * its callback.
 */
namespace Bradaza
{
    using Bradaza.Asset;
    using Bradaza.Core;
    using Bradaza.Utils;
    using WelsaDex.Primitives;
    using UnityEngine;

    /// <summary>
    /// Should only be called from the Main Thread for all of its functionality
    /// </summary>

    public class Loader
    {
        public enum LoadError
        {
            Success,
            Failed
        }

        /// <summary>
        /// Only the guid is filled in; every other rig option keeps its default before delegating.
        /// </summary>
        public static RigLoadJob LoadRig(string guid, int parentJobId = -1)
        {
            RigLoadJob.RigLoadOptions option = new RigLoadJob.RigLoadOptions();
            option.guid = guid;

            // Shares the options overload so the guid path and the options path queue jobs the
            // same way.
            return LoadRig(option, parentJobId);
        }
    
        public static RigLoadJob LoadRig(RigLoadJob.RigLoadOptions param, int parentJobId = -1)
        {
            var job = new RigLoadJob(param);
            // The parent link is set before Push, so the job enters the queue already tied to its
            // parent; -1 is what callers get when they pass none.
            job.parentId = parentJobId;
            MainQueue.Instance.Push(job);
            // The job has only been queued here; callers read its result after the queue runs it.
            return job;
        }

        public static PoseLoadJob LoadPose(PoseLoadJob.PoseLoadOptions param, int parentJobId = -1)
        {
            // Poses have no guid overload and must be loaded through PoseLoadOptions.
            var job = new PoseLoadJob(param);
            job.parentId = parentJobId;
            MainQueue.Instance.Push(job);
            return job;
        }

        public static MeshLoadJob LoadMesh(string guid, int parentJobId = -1)
        {
            // The guid alone goes into fresh options; the other mesh settings stay at their
            // defaults.
            MeshLoadJob.MeshLoadOptions option = new MeshLoadJob.MeshLoadOptions();
            option.guid = guid;

            return LoadMesh(option, parentJobId);
        }
        public static MeshLoadJob LoadMesh(MeshLoadJob.MeshLoadOptions param, int parentJobId = -1)
        {
            var job = new MeshLoadJob(param);
            job.parentId = parentJobId;
            MainQueue.Instance.Push(job);
            return job;
        }

        public static MaterialLoadJob LoadMaterial(string guid, int parentJobId = -1)
        {
            // Same wrapping as the other guid overloads: a fresh options object holding only the
            // guid.
            var option = new MaterialLoadJob.MaterialLoadOptions();
            option.guid = guid;

            return LoadMaterial(option, parentJobId);
        }

        public static MaterialLoadJob LoadMaterial(MaterialLoadJob.MaterialLoadOptions param, int parentJobId = -1)
        {
            var job = new MaterialLoadJob(param);
            job.parentId = parentJobId;
            MainQueue.Instance.Push(job);
            return job;
        }

        public static MaterialVariationLoadJob LoadMaterialVariation(string guid, int parentJobId = -1)
        {
            var option = new MaterialVariationLoadJob.MaterialVariationLoadOptions();
            option.guid = guid;

            return LoadMaterialVariation(option, parentJobId);
        }

        public static MaterialVariationLoadJob LoadMaterialVariation(MaterialVariationLoadJob.MaterialVariationLoadOptions param, int parentJobId = -1)
        {
            // Material variations are queued the same way as plain materials, with their own job
            // type.
            var job = new MaterialVariationLoadJob(param);
            job.parentId = parentJobId;
            MainQueue.Instance.Push(job);
            return job;
        }

        public static DecalLoadJob LoadDecal(string guid, int parentJobId = -1)
        {
            var option = new DecalLoadJob.DecalLoadOptions();
            option.guid = guid;

            return LoadDecal(option, parentJobId);
        }

        public static DecalLoadJob LoadDecal(DecalLoadJob.DecalLoadOptions param, int parentJobId = -1)
        {
            // Decal jobs follow the same build, link and push order as the other loaders.
            var job = new DecalLoadJob(param);
            job.parentId = parentJobId;
            MainQueue.Instance.Push(job);
            return job;
        }

        public static SchematicLoadJob LoadSchematic(string guid, int parentJobId = -1) 
        {
            // Only the guid reaches the schematic job; other options keep their defaults.
            var option = new SchematicLoadJob.SchematicLoadOptions();
            option.guid = guid;

            return LoadSchematic(option, parentJobId);
        }

        public static SchematicLoadJob LoadSchematic(SchematicLoadJob.SchematicLoadOptions param, int parentJobId = -1) 
        { 
            var job = new SchematicLoadJob(param);
            job.parentId = parentJobId;
            MainQueue.Instance.Push(job);
            return job;
        }

        public static EyeLoadJob LoadEyes(string guid, int parentJobId = -1)
        {
            var option = new EyeLoadJob.EyeLoadOptions();
            option.guid = guid;

            return LoadEyes(option, parentJobId);
        }

        public static EyeLoadJob LoadEyes(EyeLoadJob.EyeLoadOptions param, int parentJobId = -1)
        {
            // Eye jobs are created from options and queued like the rest.
            var job = new EyeLoadJob(param);
            job.parentId = parentJobId;
            MainQueue.Instance.Push(job);
            return job;
        }

        public static PartLoadJob LoadPart(string guid, int parentJobId = -1)
        {
            var option = new PartLoadJob.PartLoadOptions();
            option.guid = guid;

            return LoadPart(option, parentJobId);
        }

        public static PartLoadJob LoadPart(PartLoadJob.PartLoadOptions param, int parentJobId = -1)
        {
            // Part loads are queued unchanged, with the parent id copied onto the job.
            var job = new PartLoadJob(param);
            job.parentId = parentJobId;
            MainQueue.Instance.Push(job);
            return job;
        }

        public static ClothLoadJob LoadCloth(string guid, int parentJobId = -1)
        {
            var option = new ClothLoadJob.ClothLoadOptions();
            option.guid = guid;

            return LoadCloth(option, parentJobId);
        }

        public static ClothLoadJob LoadCloth(ClothLoadJob.ClothLoadOptions param, int parentJobId = -1)
        {
            // Cloth jobs are queued in the same order: construct, set parent, push.
            var job = new ClothLoadJob(param);
            job.parentId = parentJobId;
            MainQueue.Instance.Push(job);
            return job;
        }

        public static HairLoadJob LoadHair(string guid, int parentJobId = -1)
        {
            var option = new HairLoadJob.HairLoadOptions();
            option.guid = guid;

            return LoadHair(option, parentJobId);
        }

        public static HairLoadJob LoadHair(HairLoadJob.HairLoadOptions param, int parentJobId = -1)
        {
            // Hair jobs are queued in the same order: construct, set parent, push.
            var job = new HairLoadJob(param);
            job.parentId = parentJobId;
            MainQueue.Instance.Push(job);
            return job;
        }

        public static FigureLoadJob LoadFigure(string guid, int parentJobId = -1)
        {
            var option = new FigureLoadJob.FigureLoadOptions();
            option.guid = guid;

            return LoadFigure(option, parentJobId);
        }

        public static FigureLoadJob LoadFigure(FigureLoadJob.FigureLoadOptions param, int parentJobId = -1)
        {
            // Figure jobs are queued in the same order: construct, set parent, push.
            var job = new FigureLoadJob(param);
            job.parentId = parentJobId;
            MainQueue.Instance.Push(job);
            return job;
        }

        public static CollectionLoadJob LoadCollection(string guid, int parentJobId = -1)
        {
            var option = new CollectionLoadJob.CollectionLoadOptions();
            option.guid = guid;

            return LoadCollection(option, parentJobId);
        }

        public static CollectionLoadJob LoadCollection(CollectionLoadJob.CollectionLoadOptions param, int parentJobId = -1)
        {
            // Collection jobs are queued in the same order: construct, set parent, push.
            var job = new CollectionLoadJob(param);
            job.parentId = parentJobId;
            MainQueue.Instance.Push(job);
            return job;
        }

        public static MorphableLoadJob LoadMorphable(string guid, int parentJobId = -1)
        {
            var option = new MorphableLoadJob.MorphableLoadOptions();
            option.guid = guid;

            return LoadMorphable(option, parentJobId);
        }

        public static MorphableLoadJob LoadMorphable(MorphableLoadJob.MorphableLoadOptions param, int parentJobId = -1)
        {
            // Morphable jobs are queued in the same order: construct, set parent, push.
            var job = new MorphableLoadJob(param);
            job.parentId = parentJobId;
            MainQueue.Instance.Push(job);
            return job;
        }

        public static AvatarLoadJob LoadAvatar(string fetchGuid, int parentJobId = -1)
        {
            var option = new AvatarLoadJob.AvatarLoadOptions();
            // The parameter here is named fetchGuid but fills the same guid option as the other
            // loaders.
            option.guid = fetchGuid;
            return LoadAvatar(option, parentJobId);            
        }
    
        public static AvatarLoadJob LoadAvatar(AvatarLoadJob.AvatarLoadOptions param, int parentJobId = -1)
        {
            // Passing null for the AvatarInfo makes this the options-driven avatar load, the
            // reverse of the AvatarInfo overload below.
            var job = new AvatarLoadJob(null, param);
            job.parentId = parentJobId;
            MainQueue.Instance.Push(job);
            return job;
        }

        public static AvatarLoadJob LoadAvatar(CatalogEntry avatarEntry, int parentJobId = -1)
        {
            // Builds the info from the entry's asset info; a null entry or container throws
            // NullReferenceException here.
            AvatarInfo avatarInfo = new AvatarInfo(avatarEntry.assetInfo);
            // The avatar container is serialized to bytes now, so the job works from a snapshot of
            // the entry taken at call time.
            avatarInfo.AvatarProtoBuf = avatarEntry.avatarContainer.ProtobufToBytes();
            return LoadAvatar(avatarInfo, parentJobId);
        }

        internal static AvatarLoadJob LoadAvatar(AvatarInfo avatarInfo, int parentJobId = -1)
        {
            // Passing AvatarInfo with null options makes this job use the preloaded protobuf bytes
            // rather than a guid.
            var job = new AvatarLoadJob(avatarInfo, null);
            job.parentId = parentJobId;
            MainQueue.Instance.Push(job);
            return job;
        }

        /// <summary>
        /// Imports an .mr resource file into the asset store (the MR import request); the job
        /// completes when the import is done, with failure if the file could not be read.
        /// </summary>
        public static Job ImportMR(string path, int parentJobId = -1)
        {
            // The path goes into the job name, so each queued import is labelled with its file.
            var job = new Job { name = "Loader.ImportMR:" + path, parentId = parentJobId };
            // The function runs only when the queue executes the job; it returns null and leaves
            // completion to the callback.
            job.function = _ =>
            {
                // Completed marks the job successful, and any other status marks it failed, so the
                // job stays open until the interop callback fires.
                var args = new MRImportInterOpEventArgs(path) { CallBack = a => { if (a.Status == OperationStatus.Completed) job.CompleteWithSuccess(); else job.CompleteWithFailure(); } };
                // The job id goes with the request, linking the interop task to this job.
                SingletonSimple<InterOpQueueManager>.Instance.RequestTask(args, job.id);
                return null;
            };
            // Pushed last, after the function is set, so the queue never sees a job without work.
            MainQueue.Instance.Push(job);
            return job;
        }

        /// <summary>
        /// Load avatar by Bradaza user account associated email/eth public key
        /// </summary>
        public static AvatarLoadJob LoadAvatarFromUserId(string userId, string remoteType = "email", bool useGlobal = false, AvatarLoadJob.AvatarLoadOptions param = null, int parentJobId = -1)
        {
            // With the defaults, the id is treated as an email, useGlobal is false and no load
            // options are passed.
            var job = new AvatarLoadJob(userId, remoteType, useGlobal, param);
            job.parentId = parentJobId;
            MainQueue.Instance.Push(job);
            return job;
        }
    }
}
