/*
 * Extension methods that convert WelsaDex primitive vectors and colors to and from Unity Vector3,
 * Quaternion and Color, do PrimitiveVector3 arithmetic, deep-copy objects through BinaryFormatter,
 * and handle two string tasks. Add, Subtract, Multiply and CrossProduct build a new
 * PrimitiveVector3 from their inputs, Magnitude is built on SquareMagnitude, and NormalizeVector
 * is built on Magnitude.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using WelsaDex.Primitives;
using PrimitiveVector3 = WelsaDex.Primitives.PrimitiveVector3;

namespace Bradaza.Utils.ExtensionMethods
{
    public static class MyExtensions
    {
        public static float DotProduct(this PrimitiveVector3 lhs, PrimitiveVector3 rhs)
        {
            return lhs.X * rhs.X + lhs.Y * rhs.Y + lhs.Z * rhs.Z;
        }

        /// <summary>
        /// Component formula for lhs × rhs: (1,0,0) with (0,1,0) gives x = 0·0 − 1·0 = 0, y = 0·0 −
        /// 1·0 = 0, z = 1·1 − 0·0 = 1, so the result is (0,0,1).
        /// </summary>
        public static PrimitiveVector3 CrossProduct(this PrimitiveVector3 lhs, PrimitiveVector3 rhs)
        {
            float x = ((lhs.Y * rhs.Z) - (rhs.Y * lhs.Z));
            float y = ((rhs.X * lhs.Z) - (lhs.X * rhs.Z));
            float z = ((lhs.X * rhs.Y) - (rhs.X * lhs.Y));

            PrimitiveVector3 newvec = new PrimitiveVector3();
            newvec.X = x;
            newvec.Y = y;
            newvec.Z = z;
            return newvec;
        }

        public static PrimitiveVector3 FromVector3(this Vector3 unityVector)
        {
            PrimitiveVector3 transformVector = new PrimitiveVector3();
            // The Vector3 indexer maps 0, 1 and 2 to x, y and z.
            transformVector.X = unityVector[0];
            transformVector.Y = unityVector[1];
            transformVector.Z = unityVector[2];
            return transformVector;
        }

        public static Vector3 ToVector3(this PrimitiveVector3 primVector)
        {
            return new Vector3
            {
                x = primVector.X, y = primVector.Y, z = primVector.Z
            };
        }


        /// <summary>
        /// Components are copied as they are, and the quaternion is not normalized.
        /// </summary>
        public static Quaternion ToQuaternion(this WelsaDex.Primitives.PrimitiveVector4 primVector)
        {
            return new Quaternion
            {
                x = primVector.X, y = primVector.Y, z = primVector.Z, w = primVector.W
            };
        }

        public static WelsaDex.Primitives.PrimitiveVector4 FromQuaternion(this Quaternion unityQuaternion)
        {
            WelsaDex.Primitives.PrimitiveVector4 transformVector = new WelsaDex.Primitives.PrimitiveVector4();
            transformVector.X = unityQuaternion.x;
            transformVector.Y = unityQuaternion.y;
            transformVector.Z = unityQuaternion.z;
            transformVector.W = unityQuaternion.w;
            return transformVector;
        }


        /// <summary>
        /// For (3,4,0), SquareMagnitude is 9 + 16 = 25 and Magnitude is 5.
        /// </summary>
        public static float Magnitude(this PrimitiveVector3 vec)
        {
            return (float) Math.Sqrt(vec.SquareMagnitude());
        }

        public static float SquareMagnitude(this PrimitiveVector3 vec)
        {
            return vec.X * vec.X + vec.Y * vec.Y + vec.Z * vec.Z;
        }

        /// <summary>
        /// Divides each component by the length, so (3,4,0) becomes (0.6,0.8,0). A zero vector has
        /// length 0, so every component becomes 0/0, which is NaN for floats.
        /// </summary>
        public static void NormalizeVector(this PrimitiveVector3 vec)
        {
            var magnitude = vec.Magnitude();
            vec.X = vec.X / magnitude;
            vec.Y = vec.Y / magnitude;
            vec.Z = vec.Z / magnitude;
        }

        public static PrimitiveVector3 Add(this PrimitiveVector3 lhs, PrimitiveVector3 rhs)
        {
            PrimitiveVector3 transformVector = new PrimitiveVector3();
            transformVector.X = lhs.X + rhs.X;
            transformVector.Y = lhs.Y + rhs.Y;
            transformVector.Z = lhs.Z + rhs.Z;
            return transformVector;
        }

        public static PrimitiveVector3 Subtract(this PrimitiveVector3 lhs, PrimitiveVector3 rhs)
        {
            PrimitiveVector3 transformVector = new PrimitiveVector3();
            transformVector.X = lhs.X - rhs.X;
            transformVector.Y = lhs.Y - rhs.Y;
            transformVector.Z = lhs.Z - rhs.Z;
            return transformVector;
        }

        public static PrimitiveVector3 Multiply(this PrimitiveVector3 lhs, float scalar)
        {
            PrimitiveVector3 transformVector = new PrimitiveVector3();
            transformVector.X = lhs.X * scalar;
            transformVector.Y = lhs.Y * scalar;
            transformVector.Z = lhs.Z * scalar;
            return transformVector;
        }

        public static Color ToColor(this PrimitiveColor pc)
        {
            Color o = new Color(pc.R, pc.G, pc.B, pc.A);
            return o;
        }
        
        public static PrimitiveColor FromColor(this Color c) 
        {
            
            PrimitiveColor pc = new PrimitiveColor
            {
                R = c.r,
                G = c.g,
                B = c.b,
                A = c.a
            };

            return pc;                        
        }

        public static Color ToColor(this PrimitiveVector4 pv4)
        {
            Color o = new Color(pv4.X, pv4.Y, pv4.Z, pv4.W);
            return o;
        }

        /// <summary>
        /// Alpha is fixed at 1, so the color is opaque.
        /// </summary>
        public static Color ToColor(this PrimitiveVector3 pv3)
        {
            Color o = new Color(pv3.X, pv3.Y, pv3.Z, 1.0f);
            return o;
        }

        /// <summary>
        /// BinaryFormatter writes the whole object graph into memory and reads it back. T and every
        /// object it references must therefore be serializable, or Serialize throws
        /// SerializationException.
        /// </summary>
        public static T DeepClone<T>(this T a)
        {
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, a);
                stream.Position = 0;
                return (T) formatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// A maxLen of 0 or less keeps the whole string, and a positive one cuts it to at most that
        /// many characters before lowering. Only ASCII A to Z (65 to 90) are shifted by 32 to a to
        /// z, and all other characters stay as they are. For example, "HeLLo" with maxLen 3 gives
        /// "hel".
        /// </summary>
        public static string GetLowerSlice(this string input, int maxLen = -1)
        {

            if (maxLen > 0)
            {
                input = input.Substring(0, Math.Min(maxLen, input.Length));
            }   
                        
            char[] lowerchars = input.ToCharArray();
            for (int i = 0; i < lowerchars.Length; i++)
            {
                char c = lowerchars[i];
                if (c >= 65 && c <= 90)
                {
                    lowerchars[i] += (char)32; // to lower shift
                }
            }
            
            return new string(lowerchars);
        }
        
        /// <summary>
        /// The comparison is ordinal, so characters match only by exact char code regardless of
        /// culture. An empty match is always found, so it returns true.
        /// </summary>
        public static bool FastContains(this String input, string match)
        {
            return input.IndexOf(match, StringComparison.Ordinal) > -1;

        }

    }

}
