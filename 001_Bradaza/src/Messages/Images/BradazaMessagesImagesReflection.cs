/*
 * Builds the protobuf file descriptor for the image-processing messages once and exposes it to the
 * rest of the program. The static constructor joins the Base64 chunks, decodes them into
 * serialized descriptor bytes, and passes them to FileDescriptor.FromGeneratedCode. That call also
 * takes the descriptor of the imported TALSALIOPrimitivesReflection schema and the CLR types to
 * bind: three enums, plus ImageProcessRequest and ImageProcessResult with their property names.
 * Callers reach the result only through Descriptor, and the runtime finishes the static
 * constructor before that getter runs.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Bradaza.Messages.Images {

  /// <summary>Holder for reflection information generated from BradazaMessagesImages.proto</summary>
  public static class BradazaMessagesImagesReflection {
    #region Descriptor
    /// <summary>File descriptor for BradazaMessagesImages.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Returns the field set by the static constructor. If decoding or building fails there, type
      // initialization fails, and every later access throws TypeInitializationException instead of
      // returning null.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned only in the static constructor, so it is written once and then only read.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The CLR runs this once per application domain, under its own lock, before the first access
    /// to Descriptor. Building this descriptor reads the dependency's Descriptor first, which
    /// triggers that class's static initialization.
    /// </summary>
    static BradazaMessagesImagesReflection() {
      // The chunks are joined with no separators before decoding, so breaking a chunk or adding
      // whitespace alters the decoded bytes. Input that is not valid Base64 makes FromBase64String
      // throw FormatException.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChlBc3RyYU1lc3NhZ2VzSW1hZ2VzLnByb3RvEhVBc3RyYS5NZXNzYWdlcy5J",
            "bWFnZXMaE00zRFByaW1pdGl2ZXMucHJvdG8itgIKE0ltYWdlUHJvY2Vzc1Jl",
            "cXVlc3QSDQoFZ3VpZHMYASADKAkSDQoFcGF0aHMYAiADKAkSDQoFZGF0YXMY",
            "AyADKAwSDgoGbWlwbWFwGAogASgIEhEKCW1heF93aWR0aBgLIAEoDRISCgpt",
            "YXhfaGVpZ2h0GAwgASgNEg4KBmZsaXBfeRgNIAEoCBIQCghjb21wcmVzcxgU",
            "IAEoCBIyCgZmb3JtYXQYFSABKA4yIi5Bc3RyYS5NZXNzYWdlcy5JbWFnZXMu",
            "SW1hZ2VGb3JtYXQSDwoHcXVhbGl0eRgWIAEoAhJCCgtvdXRwdXRfdHlwZRge",
            "IAEoDjItLkFzdHJhLk1lc3NhZ2VzLkltYWdlcy5JbWFnZVByb2Nlc3NPdXRw",
            "dXRUeXBlEhAKCHBhc3N0aHJ1GB8gASgIImYKEkltYWdlUHJvY2Vzc1Jlc3Vs",
            "dBJBChJwcmltaXRpdmVfdGV4dHVyZXMYASADKAsyJS5NY3NTZGsyMC5Qcmlt",
            "aXRpdmVzLlByaW1pdGl2ZVRleHR1cmUSDQoFZGF0YXMYAiADKAwqogEKC0lt",
            "YWdlRm9ybWF0EhYKEkltYWdlRm9ybWF0VW5rbm93bhAAEhUKEUltYWdlRm9y",
            "bWF0UkdCQTMyEAESFAoQSW1hZ2VGb3JtYXRSR0IyNBACEhIKDkltYWdlRm9y",
            "bWF0QkMxEGQSEgoOSW1hZ2VGb3JtYXRCQzMQZRISCg5JbWFnZUZvcm1hdEJD",
            "NBBmEhIKDkltYWdlRm9ybWF0QkM1EGcq9BAKFlByaW1pdGl2ZVRleHR1cmVG",
            "b3JtYXQSIQodUHJpbWl0aXZlVGV4dHVyZUZvcm1hdFVua25vd24QABIgChxQ",
            "cmltaXRpdmVUZXh0dXJlRm9ybWF0QWxwaGE4EAESIgoeUHJpbWl0aXZlVGV4",
            "dHVyZUZvcm1hdEFSR0I0NDQ0EAISHwobUHJpbWl0aXZlVGV4dHVyZUZvcm1h",
            "dFJHQjI0EAMSIAocUHJpbWl0aXZlVGV4dHVyZUZvcm1hdFJHQkEzMhAEEiAK",
            "HFByaW1pdGl2ZVRleHR1cmVGb3JtYXRBUkdCMzIQBRIgChxQcmltaXRpdmVU",
            "ZXh0dXJlRm9ybWF0UkdCNTY1EAcSHQoZUHJpbWl0aXZlVGV4dHVyZUZvcm1h",
            "dFIxNhAJEh4KGlByaW1pdGl2ZVRleHR1cmVGb3JtYXREWFQxEAoSHgoaUHJp",
            "bWl0aXZlVGV4dHVyZUZvcm1hdERYVDUQDBIiCh5QcmltaXRpdmVUZXh0dXJl",
            "Rm9ybWF0UkdCQTQ0NDQQDRIgChxQcmltaXRpdmVUZXh0dXJlRm9ybWF0QkdS",
            "QTMyEA4SHwobUHJpbWl0aXZlVGV4dHVyZUZvcm1hdFJIYWxmEA8SIAocUHJp",
            "bWl0aXZlVGV4dHVyZUZvcm1hdFJHSGFsZhAQEiIKHlByaW1pdGl2ZVRleHR1",
            "cmVGb3JtYXRSR0JBSGFsZhAREiAKHFByaW1pdGl2ZVRleHR1cmVGb3JtYXRS",
            "RmxvYXQQEhIhCh1QcmltaXRpdmVUZXh0dXJlRm9ybWF0UkdGbG9hdBATEiMK",
            "H1ByaW1pdGl2ZVRleHR1cmVGb3JtYXRSR0JBRmxvYXQQFBIeChpQcmltaXRp",
            "dmVUZXh0dXJlRm9ybWF0WVVZMhAVEiUKIVByaW1pdGl2ZVRleHR1cmVGb3Jt",
            "YXRSR0I5ZTVGbG9hdBAWEh4KGlByaW1pdGl2ZVRleHR1cmVGb3JtYXRCQzZI",
            "EBgSHQoZUHJpbWl0aXZlVGV4dHVyZUZvcm1hdEJDNxAZEh0KGVByaW1pdGl2",
            "ZVRleHR1cmVGb3JtYXRCQzQQGhIdChlQcmltaXRpdmVUZXh0dXJlRm9ybWF0",
            "QkM1EBsSJgoiUHJpbWl0aXZlVGV4dHVyZUZvcm1hdERYVDFDcnVuY2hlZBAc",
            "EiYKIlByaW1pdGl2ZVRleHR1cmVGb3JtYXREWFQ1Q3J1bmNoZWQQHRIkCiBQ",
            "cmltaXRpdmVUZXh0dXJlRm9ybWF0UFZSVENfUkdCMhAeEiUKIVByaW1pdGl2",
            "ZVRleHR1cmVGb3JtYXRQVlJUQ19SR0JBMhAfEiQKIFByaW1pdGl2ZVRleHR1",
            "cmVGb3JtYXRQVlJUQ19SR0I0ECASJQohUHJpbWl0aXZlVGV4dHVyZUZvcm1h",
            "dFBWUlRDX1JHQkE0ECESIgoeUHJpbWl0aXZlVGV4dHVyZUZvcm1hdEVUQ19S",
            "R0I0ECISIgoeUHJpbWl0aXZlVGV4dHVyZUZvcm1hdEFUQ19SR0I0ECMSIwof",
            "UHJpbWl0aXZlVGV4dHVyZUZvcm1hdEFUQ19SR0JBOBAkEh8KG1ByaW1pdGl2",
            "ZVRleHR1cmVGb3JtYXRFQUNfUhApEiYKIlByaW1pdGl2ZVRleHR1cmVGb3Jt",
            "YXRFQUNfUl9TSUdORUQQKhIgChxQcmltaXRpdmVUZXh0dXJlRm9ybWF0RUFD",
            "X1JHECsSJwojUHJpbWl0aXZlVGV4dHVyZUZvcm1hdEVBQ19SR19TSUdORUQQ",
            "LBIiCh5QcmltaXRpdmVUZXh0dXJlRm9ybWF0RVRDMl9SR0IQLRIkCiBQcmlt",
            "aXRpdmVUZXh0dXJlRm9ybWF0RVRDMl9SR0JBMRAuEiQKIFByaW1pdGl2ZVRl",
            "eHR1cmVGb3JtYXRFVEMyX1JHQkE4EC8SJgoiUHJpbWl0aXZlVGV4dHVyZUZv",
            "cm1hdEFTVENfUkdCXzR4NBAwEiYKIlByaW1pdGl2ZVRleHR1cmVGb3JtYXRB",
            "U1RDX1JHQl81eDUQMRImCiJQcmltaXRpdmVUZXh0dXJlRm9ybWF0QVNUQ19S",
            "R0JfNng2EDISJgoiUHJpbWl0aXZlVGV4dHVyZUZvcm1hdEFTVENfUkdCXzh4",
            "OBAzEigKJFByaW1pdGl2ZVRleHR1cmVGb3JtYXRBU1RDX1JHQl8xMHgxMBA0",
            "EigKJFByaW1pdGl2ZVRleHR1cmVGb3JtYXRBU1RDX1JHQl8xMngxMhA1EicK",
            "I1ByaW1pdGl2ZVRleHR1cmVGb3JtYXRBU1RDX1JHQkFfNHg0EDYSJwojUHJp",
            "bWl0aXZlVGV4dHVyZUZvcm1hdEFTVENfUkdCQV81eDUQNxInCiNQcmltaXRp",
            "dmVUZXh0dXJlRm9ybWF0QVNUQ19SR0JBXzZ4NhA4EicKI1ByaW1pdGl2ZVRl",
            "eHR1cmVGb3JtYXRBU1RDX1JHQkFfOHg4EDkSKQolUHJpbWl0aXZlVGV4dHVy",
            "ZUZvcm1hdEFTVENfUkdCQV8xMHgxMBA6EikKJVByaW1pdGl2ZVRleHR1cmVG",
            "b3JtYXRBU1RDX1JHQkFfMTJ4MTIQOxImCiJQcmltaXRpdmVUZXh0dXJlRm9y",
            "bWF0RVRDX1JHQjRfM0RTEDwSJwojUHJpbWl0aXZlVGV4dHVyZUZvcm1hdEVU",
            "Q19SR0JBOF8zRFMQPRIeChpQcmltaXRpdmVUZXh0dXJlRm9ybWF0UkcxNhA+",
            "EhwKGFByaW1pdGl2ZVRleHR1cmVGb3JtYXRSOBA/EioKJlByaW1pdGl2ZVRl",
            "eHR1cmVGb3JtYXRFVENfUkdCNENydW5jaGVkEEASLAooUHJpbWl0aXZlVGV4",
            "dHVyZUZvcm1hdEVUQzJfUkdCQThDcnVuY2hlZBBBKoUBChZJbWFnZVByb2Nl",
            "c3NPdXRwdXRUeXBlEioKJkltYWdlUHJvY2Vzc091dHB1dFR5cGVQcmltaXRp",
            "dmVUZXh0dXJlEAASHQoZSW1hZ2VQcm9jZXNzT3V0cHV0VHlwZVJhdxABEiAK",
            "HEltYWdlUHJvY2Vzc091dHB1dFR5cGVFbmdpbmUQAmIGcHJvdG8z"));
      // The dependency array has to cover the schema's imports, which FromGeneratedCode resolves
      // against the decoded bytes. The library matches the three enum types and the two message
      // entries to the descriptor's top-level declarations by position, so their order must follow
      // the declarations. Each message's property-name array follows its field order: twelve names
      // for ImageProcessRequest, two for ImageProcessResult. The trailing nulls mean no oneofs,
      // nested enums, extensions or nested messages. The null after the enum array means the file
      // declares no top-level extensions.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::WelsaDex.Primitives.TALSALIOPrimitivesReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::Bradaza.Messages.Images.ImageFormat), typeof(global::Bradaza.Messages.Images.PrimitiveTextureFormat), typeof(global::Bradaza.Messages.Images.ImageProcessOutputType), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Messages.Images.ImageProcessRequest), global::Bradaza.Messages.Images.ImageProcessRequest.Parser, new[]{ "Guids", "Paths", "Datas", "Mipmap", "MaxWidth", "MaxHeight", "FlipY", "Compress", "Format", "Quality", "OutputType", "Passthru" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Messages.Images.ImageProcessResult), global::Bradaza.Messages.Images.ImageProcessResult.Parser, new[]{ "PrimitiveTextures", "Datas" }, null, null, null, null)
          }));
    }
    #endregion
  }
}

#endregion Designer generated code
