/*
 * Writes a list of primitives into a new .mr resource file in the streaming assets folder.
 * ExportMRFromItem picks a file name that is not already taken, gathers each primitive's ID,
 * header and protobuf body into three parallel lists, and passes them with the path to
 * TALSALIOResource.BuildResourceFromBytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Bradaza.Asset;
using Bradaza.Utils;
using Google.Protobuf;
using UnityEngine.Profiling;

namespace Bradaza.FileFormats
{
    class MRExporter
    {
        /// <summary>
        /// Holds the path of the last export, including any number added to avoid an existing file.
        /// </summary>
        public string MRFilePath;

        public MRExporter() { }

        /// <summary>
        /// Export the mr file from the given primitives.
        /// </summary>
        /// <param name="outputLocation"></param>
        /// <param name="filename"></param>
        /// <param name="primitivesToSerialize"></param>
        public void ExportMRFromItem(string outputLocation, string filename, List<Primitive> primitivesToSerialize)
        {
            filename = !string.IsNullOrEmpty(filename) ? filename : "default";
            outputLocation = !string.IsNullOrEmpty(outputLocation) ? outputLocation.Replace("\\", "/") : Application.streamingAssetsPath;

            MRFilePath = Path.Combine(Application.streamingAssetsPath, filename + ".mr");

            int n = 1;
            // Example: with filename "scene", if scene.mr exists it tries scene1.mr, then
            // scene2.mr, until one is free.
            while (File.Exists(MRFilePath))
            {
                MRFilePath = Path.Combine(Application.streamingAssetsPath, filename + n++ + ".mr");
            }

            // Entry i of each list belongs to the same primitive, in input order.
            List<string> resourceIds = new List<string>();
            List<string> resourceHeaders = new List<string>();
            List<byte[]> resources = new List<byte[]>();

            foreach (Primitive primitive in primitivesToSerialize)
            {
                resourceIds.Add(primitive.primitiveID);
                // Headers are passed as text, one character per protobuf byte (ISO-8859-1), so
                // every byte comes back unchanged.
                resourceHeaders.Add(System.Text.Encoding.GetEncoding("ISO-8859-1").GetString(primitive.primitiveHeader.ToByteArray()));
                resources.Add(primitive.ProtobufToBytes());
            }

            TALSALIOResource.BuildResourceFromBytes(MRFilePath, resourceIds.ToArray(), resourceHeaders.ToArray(), resources, false);
        }
    }
}
