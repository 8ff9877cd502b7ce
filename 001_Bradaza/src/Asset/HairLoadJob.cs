using UnityEngine;

namespace Bradaza.Asset
{
    /// <summary>
	/// Load job that loads a <see cref="HairItem">HairItem</see>
    /// </summary>
    public class HairLoadJob : ApiJobWithResult<HairLoadJob.HairLoadResult, Loader.LoadError>
    {
        /// <summary>
        /// Options defined by user specifying how the hair item should get loaded.
        /// </summary>
        private readonly HairLoadOptions param;

        /// <summary>
        /// Contains the error (if any) preventing HairLoadJob from completing its task.
        /// </summary>
        private Loader.LoadError loadError;

        /// <summary>
        /// Encapsulates the loaded HairItem and game object.
        /// </summary>
        private HairLoadResult result;

        /// <summary>
        /// Result from loading the schematic primitive
        /// </summary>
        protected SchematicLoadJob.SchematicLoadResult schematicLoadResult;

        /// <summary>
        /// Constructor that allows us to specify friendlyName and an action
        /// </summary>
        internal HairLoadJob(HairLoadOptions param)
        {
            // The options are kept for Execute, which reads avatarItem from them after the
            // schematic job finishes.
            this.param = param;
            name = "Hair.Load:" + param.guid;
            mainThread = true;

            this.result = new HairLoadResult();
            // These are provisional values; Execute overwrites gameObject with the one from the
            // schematic result.
            this.result.gameObject = param.gameObject;
            this.result.rigItem = param.rigItem;

            function = Execute;

            // An explicit rigItem takes precedence; otherwise the avatar's current body rig is
            // used so the schematic loads against the rig the hair will be worn on.
            if (param.rigItem == null && param.avatarItem != null)
            {
                this.result.rigItem = param.avatarItem.BodyManager.GetRigItem();
            }

            // The rig must be resolved before this point because the schematic load receives it as
            // an option.
            var loadOptions = new SchematicLoadJob.SchematicLoadOptions()
            {
                guid = param.guid,
                container = param.container,
                rigItem = this.result.rigItem,
                hidden = param.hidden
            };

            // The schematic job is parented to this job's id and is a dependency, so Execute runs
            // only after it ends.
            SchematicLoadJob schematicJob = Loader.LoadSchematic(loadOptions, this.id);

            // when the schematic load comes in, keep its result
            schematicJob.OnJobSuccess += delegate (Job job)
            {
                // The result is captured only on success; if the schematic load fails,
                // schematicLoadResult stays unset and Execute must not rely on it.
                this.schematicLoadResult = schematicJob.GetResult();
            };

            this.DependsOn(schematicJob);
        }

        /// <summary>
        /// Returns the error (if any) preventing HairLoadJob from completing its task.
        /// </summary>
        /// <returns>load error</returns>
        public override Loader.LoadError GetError()
        {
            return loadError;
        }

        /// <summary>
        /// Returns the HairItem being loaded.
        /// </summary>
        /// <returns>HairLoadResult consisting of the HairItem</returns>
        public override HairLoadResult GetResult()
        {
            return result;
        }

        /// <summary>
        /// Takes the loaded schematic result and, when an avatar is given,
        /// attaches the HairItem to that avatar.
        /// </summary>
        /// <param name="job">Job calling this function.</param>
        /// <returns>JobReturn.[Fail|Success] upon completion of load.</returns>
        /// <seealso cref="HairItem">HairItem</seealso>
        private bool? Execute(Job job)
        {
            // Assumes the schematic job succeeded and filled schematicLoadResult.
            result.gameObject = schematicLoadResult.gameObject;
            result.hairItem = schematicLoadResult.hairItem;

            // Without an avatar, the hair is loaded but left unattached and the job succeeds at
            // once.
            if (param.avatarItem != null)
            {
                // Passing false keeps the local transform, so the hair keeps its local placement
                // relative to the avatar rather than its world position.
                schematicLoadResult.gameObject.transform.SetParent(param.avatarItem.transform, false);
                Job innerJob = param.avatarItem.CompoundManager.AddCompoundItem(schematicLoadResult.compoundItem, job.id);
                // Returning null leaves the job open; it completes when the compound item has been
                // added to the avatar.
                this.CompleteAfter(innerJob);
                return null;
            }

            // true signals immediate success, as nothing else remains to wait for.
            return true;
        }

        /// <summary>
        /// Options that are used by HairLoadJob to configure how the
        /// HairItem is loaded via the given options.
        /// </summary>
        public class HairLoadOptions
        {
            /// <summary>
            /// The HairItem's Guid to load through schematic primitive.
            /// </summary>
            public string guid;

            /// <summary>
            /// An empty game object to attach additional loaded
            /// components, this game object will be extracted from
            /// the loaded primitive.
            /// </summary>
            public GameObject gameObject;

            /// <summary>
            /// Optional argument to define whether this hair is hidden or not.
            /// Defaults to true.
            /// </summary>
            public bool hidden = true;

            /// <summary>
            /// This is an optional argument. If this is defined as null, this rig
            /// will be loaded from schematic primitive.
            /// </summary>
            public RigItem rigItem;

            /// <summary>
            /// Optional argument to define what AvatarItem this HairItem will
            /// get loaded into. If this option is not defined, the only argument that
            /// will be used will be <see cref="HairLoadJob.gameobject">gameObject</see>.
            /// </summary>
            public AvatarItem avatarItem;

            /// <summary>
            /// Contains primitives cached and loaded by a setup scene. This optimization is done
            /// so that duplicate loads do not occur when a scene is loaded. If containers is specified
            /// when constructing this object, no additional disk IO will be performed.
            /// </summary>
            internal PrimitiveSchematicContainer container;
        }

        /// <summary>
		/// Contains information for the result of loading a HairItem.
        /// </summary>
        public class HairLoadResult
        {
            /// <summary>
            /// Hair Item to load into gameObject, defaults to null.
            /// </summary>
            public HairItem hairItem;

            /// <summary>
            /// Game object used for the wardrobe item to load into.
            /// </summary>
            public GameObject gameObject;

            /// <summary>
            /// The rig that was loaded with the hair.
            /// </summary>
            public RigItem rigItem;
        }
    }
}
