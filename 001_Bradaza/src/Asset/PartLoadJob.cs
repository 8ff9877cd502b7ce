/*
 * Loads a part by GUID as a main-thread job. The constructor registers the job in a static pending
 * table, starts a schematic load and depends on it, and the schematic's success handler fills the
 * result with the loaded GameObject and PartItem. Execute then either finishes at once or, when an
 * avatar is given, attaches the part to that avatar and completes only after the avatar's add job.
 * FindExistingJob lets callers reuse a load for the same GUID that is still in flight.
 */
using System.Collections.Generic;
using UnityEngine;
using Bradaza.Core;

using WelsaDex.Primitives;
using Loader = Bradaza.Loader;

namespace Bradaza.Asset
{
	public class PartLoadJob : ApiJobWithResult<PartLoadJob.PartLoadResult, Loader.LoadError>
	{
		public class PartLoadOptions
		{
			public string guid;
			public GameObject gameObject;
			public RigItem rigItem;
			public AvatarItem avatarItem;

			public bool hidden = false;
		}

		public class PartLoadResult
		{
			public RigItem rigItem;
			public PartItem partItem;
			public GameObject gameObject;
		}

		protected static Dictionary<string, PartLoadJob> _pendingLoad = new Dictionary<string, PartLoadJob>();

		private readonly PartLoadOptions param;

		private Loader.LoadError loadError;
		private PartLoadResult result;

		private SchematicLoadJob.SchematicLoadResult schematicResult;

		internal PartLoadJob(PartLoadOptions param)
		{
			this.param = param;
			// A second job for the same GUID replaces the earlier entry. The finally handler below
			// removes the entry.
			_pendingLoad[param.guid] = this;

			this.name = "Part.Load:" + param.guid;
			this.mainThread = true;

			this.function = Execute;

			result = new PartLoadResult(){
				rigItem = param.rigItem,
				gameObject = param.gameObject,
			};

			// Without an explicit rig, the avatar's body rig is used so the schematic loads
			// against it.
			if( result.rigItem == null && param.avatarItem != null )
			{
				result.rigItem = param.avatarItem.BodyManager.GetRigItem();
			}

			SchematicLoadJob.SchematicLoadOptions schematicLoadOptions =
				new SchematicLoadJob.SchematicLoadOptions
				{
					guid = param.guid,
					hidden = param.hidden,
					rigItem = result.rigItem,
				};
			
			var schematicJob = Loader.LoadSchematic( schematicLoadOptions, id );

			schematicJob.OnJobSuccess += ( Job job ) =>
			{
				schematicResult = schematicJob.GetResult();
				result.gameObject = schematicResult.gameObject;
				// The cast yields null when the loaded compound item is not a PartItem.
				result.partItem = schematicResult.compoundItem as PartItem;
			};

			DependsOn( schematicJob );

			OnJobFinally += ( Job job ) =>
			{
				_pendingLoad.Remove(param.guid);
			};
		}

		public override Loader.LoadError GetError()
		{
			return loadError;
		}

		public override PartLoadResult GetResult()
		{
			return result;
		}

		internal static PartLoadJob FindExistingJob(string guid)
		{
			if (_pendingLoad.ContainsKey(guid))
			{
				return _pendingLoad[guid];
			}

			return null;
		}

		private bool? Execute(Job job)
		{
			if (param.avatarItem != null)
			{
				// schematicResult comes from the success handler above. Passing false keeps the
				// object's local transform under the new parent.
				schematicResult.gameObject.transform.SetParent(param.avatarItem.transform, false);
				var addJob = param.avatarItem.CompoundManager.AddCompoundItem(schematicResult.compoundItem, job.id);
				CompleteAfter(addJob);
				// Returning null leaves the job open until the avatar's add job finishes, as
				// arranged by CompleteAfter.
				return null;
			}
			else
			{
				return true;
			}
		}
	}
}
