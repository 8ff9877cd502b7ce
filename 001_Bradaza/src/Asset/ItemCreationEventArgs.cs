using System;

namespace Bradaza.Asset
{
    /// <summary>
    /// BradazaEventArgs for events dealing with evaluating if a SchematicItem is valid
    /// and if not why it isn't. 
    /// This class should be used within component factories, which should be evaluated
    /// on class creation, not game time for correctness.
    /// </summary>

    class ItemCreationEventArgs : EventArgs
    {
        /// <summary>
        /// Determines the status of the schematic item evaluation
        /// </summary>
		public OperationStatus status;

		/// <summary>
		/// Determines the type of item that triggered the event
		/// </summary>
        public Type itemType;

		/// <summary>
		/// An error message.
		/// </summary>
        public String ErrorMessage;

		/// <summary>
		/// Guid of the item the event is about.
		/// </summary>
		public string itemBradazaGuid;
    }

    /// <summary>
    /// Event args that add a field for <c>CompoundItem</c> related issues.
    /// </summary>

    class CompoundItemCreationEventArgs : ItemCreationEventArgs
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="Bradaza.Asset.CompoundItemCreationEventArgs"/> class.
		/// </summary>
		public CompoundItemCreationEventArgs()
        {
            // Every instance reports CompoundItem as its item type; compoundItemType carries the
            // more specific type.
            this.itemType = typeof(CompoundItem);
        }

		/// <summary>
		/// The CompoundItem that was created
		/// </summary>
        public CompoundItem itemCreated;

		/// <summary>
		/// Compound item type.
		/// </summary>
        public Type compoundItemType;
    }

    /// <summary>
    /// Event args for events related to evaluating if a Morphable is valid. 
    /// </summary>
    class MorphCreationEventArgs : ItemCreationEventArgs
    {
		/// <summary>
		/// the source morph that's responsible for the creation of this
		/// morph.
		/// </summary>
        public PrimitiveMorphableContainer originMorph;

		/// <summary>
		/// the mesh that the morph is being applied on.
		/// </summary>
        public MeshItem insertionTargetMesh;

		/// <summary>
		/// an associated morph value
		/// </summary>
        public float morphValue;

		/// <summary>
		/// Morph created.
		/// </summary>
        public PrimitiveMorphableContainer morphCreated;
    }
}
