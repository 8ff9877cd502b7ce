/*
 * Wraps a protobuf morphable-animation message as a primitive. It reads and writes the message as
 * bytes or as a file, and converts it to and from a MorphableAnimationItem whose curve is a Unity
 * AnimationCurve. The wrap-mode and weighted-mode helpers translate enums between the two sides
 * and map any unlisted value to Default or None. The constructor creates an empty message, so the
 * ID and name getters and the converters have something to read before any load.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Google.Protobuf;
using Bradaza.Core;
using WelsaDex.Primitives;
using WrapMode = WelsaDex.Primitives.WrapMode;
using WeightedMode = WelsaDex.Primitives.WeightedMode;

namespace Bradaza.Asset
{
	[Serializable]
	class PrimitiveMorphableAnimationContainer : Primitive
	{
		/// <summary>
		/// Backing message for Data; each read replaces it whole.
		/// </summary>
		[ProtoSerializable] private PrimitiveMorphableAnimation primitive = null;

		public PrimitiveMorphableAnimationContainer()
		{
			this.Data = new PrimitiveMorphableAnimation();
	
		}

		public override string primitiveID
		{
			get
			{
				return primitive.Id;
			}
		}

		public override string primitiveName
		{
			get
			{
				return primitive.Name;
			}
		}

		public override BradazaPrimitiveType primitiveType
		{
			get
			{
				return BradazaPrimitiveType.PrimMorphableAnimation;
			}
		}

		public override byte[] ProtobufToBytes()
		{
			return primitive.ToByteArray();
		}

		public override bool ReadFromBytes(byte[] data)
		{
			bool retVal = false;
			try {
				// On a parse exception the old message stays in place, the error is only logged,
				// and false is returned.
				Data = PrimitiveMorphableAnimation.Parser.ParseFrom(data);
				retVal = true;
			}
			catch( Exception e ) {
				Debug.LogException(e);
			}

			return retVal;
		}

		/// <summary>
		/// The first argument is not used and path names the file itself. Parse errors here are not
		/// caught, so they reach the caller.
		/// </summary>
		public override void ReadFromFile(string ignored, string path)
		{
			using (var input = File.OpenRead(path))
			{
				Data = PrimitiveMorphableAnimation.Parser.ParseFrom( input );
			}
		}

		/// <summary>
		/// Creates or overwrites the file at path with the serialized message.
		/// </summary>
		public override void WriteToFile( string path )
		{
			using (var output = File.Create( path ))
			{
				Data.WriteTo( output );
			}
		}

		static public WrapMode GetWrapMode( UnityEngine.WrapMode mode )
		{
			WrapMode retVal = WrapMode.Default;

			switch( mode ) {
			// Both clamp variants map to Clamp, so ClampForever comes back as Clamp after a round
			// trip through the message.
			case UnityEngine.WrapMode.Clamp:
			case UnityEngine.WrapMode.ClampForever:
				retVal = WrapMode.Clamp;
				break;
			case UnityEngine.WrapMode.Loop:
				retVal = WrapMode.Loop;
				break;
			case UnityEngine.WrapMode.PingPong:
				retVal = WrapMode.PingPong;
				break;
			case UnityEngine.WrapMode.Default :
			default:
				retVal = WrapMode.Default;
				break;
			}

			return retVal;
		}

		static public UnityEngine.WrapMode GetWrapMode( WrapMode mode )
		{
			UnityEngine.WrapMode retVal = new UnityEngine.WrapMode();

			switch( mode ) {
			case WrapMode.Clamp:
				retVal = UnityEngine.WrapMode.Clamp;
				break;
			case WrapMode.Loop:
				retVal = UnityEngine.WrapMode.Loop;
				break;
			case WrapMode.PingPong:
				retVal = UnityEngine.WrapMode.PingPong;
				break;
			case WrapMode.Default:
			default:
				retVal = UnityEngine.WrapMode.Default;
				break;
			}

			return retVal;
		}

		WeightedMode GetWeightedMode( UnityEngine.WeightedMode mode )
		{
			WeightedMode retVal = WeightedMode.None;

			switch( mode ) {
			case UnityEngine.WeightedMode.In:
				retVal = WeightedMode.In;
				break;
			case UnityEngine.WeightedMode.Out:
				retVal = WeightedMode.Out;
				break;
			case UnityEngine.WeightedMode.Both:
				retVal = WeightedMode.Both;
				break;
			case UnityEngine.WeightedMode.None:
			default:
				retVal = WeightedMode.None;
				break;
			}

			return retVal;
		}

		UnityEngine.WeightedMode GetWeightedMode( WeightedMode mode )
		{
			UnityEngine.WeightedMode retVal = new UnityEngine.WeightedMode();

			switch( mode ) {
			case WeightedMode.In:
				retVal = UnityEngine.WeightedMode.In;
				break;
			case WeightedMode.Out:
				retVal = UnityEngine.WeightedMode.Out;
				break;
			case WeightedMode.Both:
				retVal = UnityEngine.WeightedMode.Both;
				break;
			case WeightedMode.None:
			default:
				retVal = UnityEngine.WeightedMode.None;
				break;
			}

			return retVal;
		}

		public void ConvertToUnityData( ref MorphableAnimationItem item )
		{
			// Fields are copied onto the existing item. The GUID list is copied into a new list,
			// so later edits on the item leave the message unchanged.
			item.m_playMode = primitive.PlayMode;
			item.m_morphableGuids = new List<string>(primitive.MorphableGuids);
			item.m_controllerId = primitive.ControllerId;
			item.m_controllerLayer = primitive.ControllerLayer;
			item.m_controllerClip = primitive.ControllerClip;

			// A fresh curve is built on each call, so any keys on the item's previous curve are
			// dropped.
			AnimationCurve curve = new AnimationCurve();
			curve.postWrapMode = GetWrapMode( primitive.PostWrapMode );
			curve.preWrapMode = GetWrapMode( primitive.PreWrapMode );

			foreach( var key in primitive.Keyframes ) {
				Keyframe k = new Keyframe();
				k.inTangent = key.InTangent;
				k.outTangent = key.OutTangent;
				k.time = key.Time;
				k.inWeight = key.InWeight;
				k.outWeight = key.OutWeight;
				// Every keyframe field is copied one to one; only weightedMode goes through the
				// enum mapping.
				k.weightedMode =  GetWeightedMode( key.WeightedMode );
				k.value = key.Value;

				curve.AddKey( k );
			}

			item.m_animationCurve = curve;
		}

		public void ConvertFromUnityData( MorphableAnimationItem item )
		{
			primitive.PlayMode = item.m_playMode;
			// Guids here and keyframes below are cleared before refilling, so repeated calls
			// replace the data instead of adding to it.
			primitive.MorphableGuids.Clear();
			primitive.MorphableGuids.AddRange(item.m_morphableGuids);
			primitive.ControllerId = item.m_controllerId;
			primitive.ControllerLayer = item.m_controllerLayer;
			primitive.ControllerClip = item.m_controllerClip;

			AnimationCurve curve = item.m_animationCurve;
			primitive.PostWrapMode = GetWrapMode( curve.postWrapMode );
			primitive.PreWrapMode = GetWrapMode( curve.preWrapMode );

			var keyframes = primitive.Keyframes;
			keyframes.Clear();
			foreach( var key in curve.keys ) {
				var k = new PrimitiveMorphableAnimationKeyframe();
				k.InTangent = key.inTangent;
				k.OutTangent = key.outTangent;
				k.Time = key.time;
				k.InWeight = key.inWeight;
				k.OutWeight = key.outWeight;
				k.WeightedMode =  GetWeightedMode( key.weightedMode );
				k.Value = key.value;

				keyframes.Add( k );
			}
		}

		public PrimitiveMorphableAnimation Data {
			get { return primitive; }
			set { primitive = value; }
		}
	}
}
