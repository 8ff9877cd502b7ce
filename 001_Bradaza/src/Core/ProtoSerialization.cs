/*
 * Converts an object's protobuf message fields to and from two parallel string lists, one of field
 * names and one of Base64 message bytes. GetPrimitiveFields selects the fields marked
 * ProtoSerializable. Serialize fills the lists, and Deserialize matches the stored names back to
 * fields and merges the bytes in. Both methods return at once when SerializationPreventer.InGUI()
 * is true.
 */
using Google.Protobuf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
namespace Bradaza.Core
{
    class ProtoSerialization
    {
        /// <summary>
        /// Only instance fields of context are considered, public or not; static fields are skipped
        /// even when marked.
        /// </summary>
        public static List<FieldInfo> GetPrimitiveFields(Type context)
        {
            var result = new List<FieldInfo>();
            var fields = context.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            foreach (var field in fields)
            {
                var attrs = (ProtoSerializable[])field.GetCustomAttributes(typeof(ProtoSerializable), true);

                if (attrs.Length > 0)
                {
                    result.Add(field);
                }
            }
            return result;
        }
        public static void Serialize(object self, Type context, List<string> _containerKeys, List<string> _containerData)
        {
            if (SerializationPreventer.InGUI()) return;
            if (_containerData==null)
            {
                _containerData = new List<string>();
            }
            if (_containerKeys == null)
            {
                _containerKeys = new List<string>();
            }
            // Clearing first means index i of the keys always pairs with index i of the data from
            // this pass.
            _containerData.Clear();
            _containerKeys.Clear();
            var fields = GetPrimitiveFields(context);
            foreach (var field in fields)
            {
                var obj = field.GetValue(self);
                // Null fields get no entry, so Deserialize later finds no key for them.
                if (obj == null)
                {
                    continue;
                }
                // Every marked field must hold an IMessage, or this cast throws
                // InvalidCastException.
                var pMsg = (IMessage)obj;
                var data = pMsg.ToByteArray();

                var b64 = Convert.ToBase64String(data);
                _containerKeys.Add(field.Name);
                _containerData.Add(b64);

            }
        }

        public static void Deserialize(object self, Type context, List<string> _containerKeys, List<string> _containerData)
        {
            if (SerializationPreventer.InGUI()) return;
            // Because the lists are cleared at the end, a second call without a new Serialize
            // returns here.
            if (_containerKeys.Count <= 0)
            {
                return;
            }
            var fields = GetPrimitiveFields(context);
            foreach (var field in fields)
            {
                int idx = -1;
                for (int i = 0; i < _containerKeys.Count; i++)
                {
                    string key = _containerKeys[i];
                    if (key==field.Name)
                    {
                        idx = i;
                        break;
                    }
                }
                if (idx< 0)
                {
                    Debug.LogWarning("Failed to locate container for: " + field.Name);
                    continue;
                }
                var serializedData = _containerData[idx];
                var type = field.FieldType;
                var data = Convert.FromBase64String(serializedData);

                var instance = (IMessage)field.GetValue(self);
                if (instance==null)
                {
                    // The field type needs a parameterless constructor.
                    instance = (IMessage)Activator.CreateInstance(type);
                    field.SetValue(self, instance);
                }


                // MergeFrom adds to existing contents, so a repeated field already holding two
                // items keeps them and gains the stored ones.
                instance.MergeFrom(data);
            }
            _containerKeys.Clear();
            _containerData.Clear();
        }
    }
}
