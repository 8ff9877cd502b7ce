/*
 * Declares the contract for small serializable assets and a base class whose identity properties
 * throw until a subclass overrides them. The base builds a PrimitiveBase header from the
 * overridden id, name and type. It hooks Unity's serialization callbacks to pass its runtime type
 * and two string lists to ProtoSerialization. A static map, filled once by the static constructor,
 * gives a factory for each of eight primitive types, so a caller can create an empty container
 * from a type value and then fill it with ReadFromFile or ReadFromBytes.
 */
namespace Bradaza.Asset
{
	using Core;
    using Google.Protobuf;
    using WelsaDex.Primitives;
    using Serialization;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// The primitive base class can be used for shiping small files (protobufs/texture)
    /// </summary>
	public interface IPrimitive
	{
		/// <summary>
		/// In the shown containers this is the wrapped message's Id, which WriteToFile also uses as
		/// the file name.
		/// </summary>
		string primitiveID
		{
			get;
		}
		string primitiveName
		{
			get;
		}
		BradazaPrimitiveType primitiveType
		{
			get;
		}
		DateTime Timestamp
		{
			get;
			set;
		}
		PrimitiveBase primitiveHeader
		{
			get;
		}
		/// <summary>
		/// The shown containers treat path as a folder and write to path + "/" + primitiveID.
		/// </summary>
		void WriteToFile(string path);
		/// <summary>
		/// The guid is the file name looked up inside the folder given by path.
		/// </summary>
		void ReadFromFile(string guid, string path);
		/// <summary>
		/// Returns true only when the bytes parsed; the shown containers log a parse exception and
		/// return false instead of throwing.
		/// </summary>
		bool ReadFromBytes(byte[] data);
		void DoCustomDatastoreRegistration(string path = null);
		byte[] ProtobufToBytes();
	}

	internal class Primitive : IPrimitive, ISerializationCallbackReceiver
	{
		/// <summary>
		/// ProtoSerialization fills this list and _containerKeys in OnBeforeSerialize and reads
		/// them back in OnAfterDeserialize.
		/// </summary>
		protected List<string> _containerData = new List<string>();

		protected List<string> _containerKeys = new List<string>();

		protected object _lock = new object();

		/// <summary>
		/// Gives a factory per type, so a stored type value can produce an empty container of the
		/// matching class.
		/// </summary>
		public static Dictionary<BradazaPrimitiveType, Func<IPrimitive>> TypeToNewContainerMap;

		private DateTime timeStamp;

		/// <summary>
		/// Throws here, so primitiveHeader works only on subclasses that override all three
		/// identity properties.
		/// </summary>
		public virtual string primitiveID
		{
			get
            {
                throw new NotSupportedException();
            }
		}

		public virtual string primitiveName
		{
			get
            {
                throw new NotSupportedException();
            }
		}

		public virtual BradazaPrimitiveType primitiveType
		{
			get
            {
                throw new NotSupportedException();
            }
		}

		public virtual DateTime Timestamp
		{
			get
			{
                return timeStamp;
			}
			set
			{
				timeStamp = value;
			}
		}

		public PrimitiveBase primitiveHeader
		{
			get
			{
				// A new header is built on every read, so edits to the returned object do not
				// change the primitive.
				PrimitiveBase primitiveBase = new PrimitiveBase();
				primitiveBase.Id = primitiveID;
				primitiveBase.Name = primitiveName;
				primitiveBase.PrimitiveDataType = primitiveType;
				return primitiveBase;
			}
		}

		public void OnBeforeSerialize()
		{
			// Passing the runtime type rather than Primitive lets ProtoSerialization work with the
			// subclass's own members.
			ProtoSerialization.Serialize(this, base.GetType(), _containerKeys, _containerData);
		}

		public void OnAfterDeserialize()
		{
			// An empty key list means nothing was stored, so deserialization is skipped and fields
			// keep their initial values.
			if (_containerKeys.Count > 0)
			{
				ProtoSerialization.Deserialize(this, base.GetType(), _containerKeys, _containerData);
			}
		}

		public virtual void WriteToFile(string path)
		{
		}

		public virtual void ReadFromFile(string guid, string path)
		{
		}

		public virtual bool ReadFromBytes(byte[] data)
		{
			// The base has no message to parse into, so it reports failure.
			return false;
		}

		public virtual void DoCustomDatastoreRegistration(string path = null)
		{
		}

		public virtual byte[] ProtobufToBytes()
        {
            // Null means the base holds no protobuf payload.
            return null;
        }

		static Primitive()
		{
			// Runs once, before Primitive is first used, so the map is complete before any lookup.
			Dictionary<BradazaPrimitiveType, Func<IPrimitive>> dictionary = new Dictionary<BradazaPrimitiveType, Func<IPrimitive>>();
			dictionary.Add(BradazaPrimitiveType.PrimMaterial, () => new PrimitiveMaterialContainer());
			dictionary.Add(BradazaPrimitiveType.PrimMesh, () => new PrimitiveMeshContainer());
			dictionary.Add(BradazaPrimitiveType.PrimRig, () => new PrimitiveRigContainer());
			dictionary.Add(BradazaPrimitiveType.PrimSchematic, () => new PrimitiveSchematicContainer());
			dictionary.Add(BradazaPrimitiveType.PrimTexture, () => new PrimitiveTextureContainer());
			dictionary.Add(BradazaPrimitiveType.PrimMount, () => new PrimitiveMountingPointContainer());
			dictionary.Add(BradazaPrimitiveType.PrimAvatar, () => new PrimitiveAvatarSchematicContainer());
			dictionary.Add(BradazaPrimitiveType.PrimDecal, () => new PrimitiveDecalContainer());
			TypeToNewContainerMap = dictionary;
		}
	}
}
