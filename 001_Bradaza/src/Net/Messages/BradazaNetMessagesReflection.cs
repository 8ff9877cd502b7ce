#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Bradaza.Net.Messages {

  /// <summary>Holder for reflection information generated from BradazaNetMessages.proto</summary>
  public static partial class BradazaNetMessagesReflection {

    #region Descriptor
    /// <summary>File descriptor for BradazaNetMessages.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Returns the descriptor built by the static constructor. The runtime finishes that
      // constructor before this getter first runs, so a caller never sees the field unassigned. If
      // construction threw, this read and every later one raise TypeInitializationException
      // instead of returning null. Callers therefore get either a fully linked descriptor or an
      // exception, never a partly built one.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned once, in the static constructor below, and written nowhere else in this class. The
    /// single instance handed out by Descriptor is therefore shared by every caller for the
    /// lifetime of the application domain. It is not marked readonly, so keeping the one-assignment
    /// rule is up to this class.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The runtime runs this initializer once, with its own locking, before the first access to any
    /// static member of the class. Concurrent first readers wait rather than seeing a partial
    /// result. All decoding and linking happen eagerly here, so the cost is paid on first touch and
    /// never again. Any exception thrown here leaves the class unusable for the rest of the
    /// process. Such an exception can come from malformed Base64 or from bytes that disagree with
    /// the type table. The embedded bytes and the table must therefore always be changed together
    /// and kept in step.
    /// </summary>
    static BradazaNetMessagesReflection() {
      // The descriptor text is split into chunks only to keep source lines short. string.Concat
      // rejoins them in their listed order with nothing in between, and FromBase64String turns the
      // result into the serialized descriptor bytes. Reordering, trimming or editing any chunk
      // changes those bytes. A bad Base64 character or length raises FormatException here, which
      // callers see as TypeInitializationException. The bytes declare the messages and fields that
      // the table passed to FromGeneratedCode has to mirror entry for entry.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChZBc3RyYU5ldE1lc3NhZ2VzLnByb3RvEhJBc3RyYS5OZXQuTWVzc2FnZXMi",
            "GgoMTmV0SURSZXF1ZXN0EgoKAklEGAEgASgEIh4KEE5ldFN0cmluZ1JlcXVl",
            "c3QSCgoCSUQYASABKAkiHwoQTmV0TGlzdElEUmVxdWVzdBILCgNJRHMYASAD",
            "KAQiNAoQTmV0U2V0QXBwUmVxdWVzdBINCgVBcHBJZBgBIAEoBBIRCglTZWNy",
            "ZXRLZXkYAiABKAkiawoPTmV0Q2FydEN1cnJlbmN5EhAKCEN1cnJlbmN5GAEg",
            "ASgJEgwKBE5hbWUYAiABKAkSDgoGU3ltYm9sGAMgASgJEhUKDURlY2ltYWxQ",
            "b2ludHMYBCABKA0SEQoJSXNWaXJ0dWFsGAUgASgIImkKDU5ldENhcnRDb25m",
            "aWcSCgoCSUQYASABKAQSDAoETmFtZRgCIAEoCRIMCgRUYWdzGAMgAygJEhgK",
            "EEFjY2VwdGVkQ3VycmVuY3kYBCADKAkSFgoOUm9vdENhdGVnb3J5SUQYBSAB",
            "KAQioQEKFU5ldEdldEFwcEluZm9SZXNwb25zZRI2CgtDYXJ0Q29uZmlncxgC",
            "IAMoCzIhLkFzdHJhLk5ldC5NZXNzYWdlcy5OZXRDYXJ0Q29uZmlnEhcKD0Fz",
            "c2V0Q2F0ZWdvcnlJRBgDIAEoBBI3CgpDdXJyZW5jaWVzGAQgAygLMiMuQXN0",
            "cmEuTmV0Lk1lc3NhZ2VzLk5ldENhcnRDdXJyZW5jeSKkAQoPTmV0RnVsbENh",
            "dGVnb3J5EgoKAklEGAEgASgEEhEKCVBhcmVudElEcxgCIAMoBBISCgpQcm9k",
            "dWN0SURzGAMgAygEEhgKEENoaWxkQ2F0ZWdvcnlJRHMYBCADKAQSDgoGSXNS",
            "b290GAUgASgIEg0KBVRpdGxlGAYgASgJEg4KBkFjdGl2ZRgHIAEoCBIVCg1W",
            "aXNpYmxlSW5NZW51GAggASgIIlUKGk5ldEdldENhdGVnb3J5RnVsbFJlc3Bv",
            "bnNlEjcKCkNhdGVnb3JpZXMYASADKAsyIy5Bc3RyYS5OZXQuTWVzc2FnZXMu",
            "TmV0RnVsbENhdGVnb3J5IqMBChxOZXRHZXRDYXRlZ29yeURldGFpbFJlc3Bv",
            "bnNlEgoKAklEGAEgASgEEg0KBVRpdGxlGAIgASgJEg4KBkFjdGl2ZRgDIAEo",
            "CBITCgtTaG93QmFubmVycxgEIAEoCBIVCg1TaG93U3VnZ2VzdGVkGAUgASgI",
            "EhgKEENoaWxkQ2F0ZWdvcnlJRHMYBiADKAQSEgoKUHJvZHVjdElEcxgHIAMo",
            "BCJZCg9OZXRQcm9kdWN0UHJpY2USDQoFUHJpY2UYASABKA0SFAoMRGlzcGxh",
            "eVByaWNlGAIgASgJEhAKCEN1cnJlbmN5GAMgASgJEg8KB1RheGFibGUYBCAB",
            "KAgizwEKGU5ldEdldFByb2R1Y3RTbGFiUmVzcG9uc2USCgoCSUQYASABKAQS",
            "DAoETmFtZRgCIAEoCRILCgNTS1UYAyABKAkSMwoGUHJpY2VzGAQgAygLMiMu",
            "QXN0cmEuTmV0Lk1lc3NhZ2VzLk5ldFByb2R1Y3RQcmljZRILCgNVUkwYBSAB",
            "KAkSDAoEVHlwZRgGIAEoCRIQCghJbWFnZVVSTBgHIAEoCRINCgVJbWFnZRgI",
            "IAEoCRIMCgRUYWdzGAkgAygJEgwKBEhhc2gYCiABKAkiVwoXTmV0R2V0U2xh",
            "YnNCeUlkUmVzcG9uc2USPAoFU2xhYnMYASADKAsyLS5Bc3RyYS5OZXQuTWVz",
            "c2FnZXMuTmV0R2V0UHJvZHVjdFNsYWJSZXNwb25zZSJLChZOZXRBc3NldFBy",
            "b2R1Y3REZXRhaWxzEgoKAklEGAEgASgEEhIKCkFzc2V0R1VJRHMYAiADKAkS",
            "EQoJTWluUHJpY2VzGAMgASgNIlAKIE5ldFZpcnR1YWxDdXJyZW5jeVByb2R1",
            "Y3REZXRhaWxzEgoKAklEGAEgASgEEhAKCEN1cnJlbmN5GAIgASgJEg4KBkFt",
            "b3VudBgDIAEoDSKIBAobTmV0R2V0UHJvZHVjdERldGFpbFJlc3BvbnNlEgoK",
            "AklEGAEgASgEEgwKBE5hbWUYAiABKAkSCwoDU0tVGAMgASgJEgwKBFR5cGUY",
            "BCABKAkSMwoGUHJpY2VzGAUgAygLMiMuQXN0cmEuTmV0Lk1lc3NhZ2VzLk5l",
            "dFByb2R1Y3RQcmljZRIOCgZBY3RpdmUYBiABKAgSCwoDVVJMGAcgASgJEhUK",
            "DVZhcmlhYmxlUHJpY2UYCCABKAgSEAoISXNCdW5kbGUYCSABKAgSFQoNU3Vi",
            "UHJvZHVjdElkcxgKIAMoBBITCgtCdW5kbGVQcmljZRgLIAEoCBIQCghIYXNT",
            "dG9jaxgMIAEoCBIQCghTdG9ja051bRgNIAEoDRITCgtEZXNjcmlwdGlvbhgO",
            "IAEoCRIMCgRUYWdzGA8gAygJEhMKC0NyZWF0ZWRUaW1lGBAgASgEEhEKCUlt",
            "YWdlVVJMcxgRIAMoCRJYChpWaXJ0dWFsQ3VycmVuY3lUeXBlRGV0YWlscxgS",
            "IAEoCzI0LkFzdHJhLk5ldC5NZXNzYWdlcy5OZXRWaXJ0dWFsQ3VycmVuY3lQ",
            "cm9kdWN0RGV0YWlscxJEChBBc3NldFR5cGVEZXRhaWxzGBMgASgLMiouQXN0",
            "cmEuTmV0Lk1lc3NhZ2VzLk5ldEFzc2V0UHJvZHVjdERldGFpbHMiXwoaTmV0",
            "R2V0UHJvZHVjdHNCeUlkUmVzcG9uc2USQQoIUHJvZHVjdHMYASADKAsyLy5B",
            "c3RyYS5OZXQuTWVzc2FnZXMuTmV0R2V0UHJvZHVjdERldGFpbFJlc3BvbnNl",
            "Ii4KHU5ldEdldFByb2R1Y3RzQnlBc3NldHNSZXF1ZXN0Eg0KBUdVSURTGAEg",
            "AygJIhsKCUxpc3RPZklEcxIOCgZ2YWx1ZXMYASADKAQiuwEKHk5ldEdldFBy",
            "b2R1Y3RzQnlBc3NldHNSZXNwb25zZRJMCgVHVUlEUxgBIAMoCzI9LkFzdHJh",
            "Lk5ldC5NZXNzYWdlcy5OZXRHZXRQcm9kdWN0c0J5QXNzZXRzUmVzcG9uc2Uu",
            "R1VJRFNFbnRyeRpLCgpHVUlEU0VudHJ5EgsKA2tleRgBIAEoCRIsCgV2YWx1",
            "ZRgCIAEoCzIdLkFzdHJhLk5ldC5NZXNzYWdlcy5MaXN0T2ZJRHM6AjgBIh0K",
            "C0xpc3RPZkdVSURzEg4KBnZhbHVlcxgBIAMoCSK3AQoeTmV0R2V0QXNzZXRz",
            "QnlQcm9kdWN0c1Jlc3BvbnNlEkgKA2lkcxgBIAMoCzI7LkFzdHJhLk5ldC5N",
            "ZXNzYWdlcy5OZXRHZXRBc3NldHNCeVByb2R1Y3RzUmVzcG9uc2UuSWRzRW50",
            "cnkaSwoISWRzRW50cnkSCwoDa2V5GAEgASgEEi4KBXZhbHVlGAIgASgLMh8u",
            "QXN0cmEuTmV0Lk1lc3NhZ2VzLkxpc3RPZkdVSURzOgI4ASKgAQoRTmV0Qmls",
            "bGluZ1Byb2ZpbGUSEgoKQ3VzdG9tZXJJRBgBIAEoBBIKCgJJRBgCIAEoCRIQ",
            "CghMYXN0Rm91chgDIAEoCRIQCghFeHBNb250aBgEIAEoDRIPCgdFeHBZZWFy",
            "GAUgASgNEhAKCENhcmRUeXBlGAYgASgJEhEKCUFkZHJlc3NJRBgHIAEoBBIR",
            "CglJc0RlZmF1bHQYCCABKAgiWAoZTmV0R2V0QmlsbGluZ0xpc3RSZXNwb25z",
            "ZRI7CgxDYXJkUHJvZmlsZXMYASADKAsyJS5Bc3RyYS5OZXQuTWVzc2FnZXMu",
            "TmV0QmlsbGluZ1Byb2ZpbGUi/AEKFE5ldEFkZEJpbGxpbmdSZXF1ZXN0Eg8K",
            "B0NhcmROdW0YASABKAkSFAoMQ2FyZEV4cE1vbnRoGAIgASgNEhMKC0NhcmRF",
            "eHBZZWFyGAMgASgNEg8KB0NhcmRDQ1YYBCABKA0SEQoJRmlyc3ROYW1lGAUg",
            "ASgJEhAKCExhc3ROYW1lGAYgASgJEg8KB0FkZHJlc3MYByABKAkSDAoEQ2l0",
            "eRgIIAEoCRINCgVTdGF0ZRgJIAEoCRILCgNaaXAYCiABKAkSDwoHQ291bnRy",
            "eRgLIAEoCRITCgtQaG9uZU51bWJlchgMIAEoCRIRCglJc0RlZmF1bHQYDSAB",
            "KAgiSwoVTmV0QWRkQmlsbGluZ1Jlc3BvbnNlEhgKEEJpbGxpbmdQcm9maWxl",
            "SUQYASABKAkSGAoQQmlsbGluZ0FkZHJlc3NJRBgCIAEoBCJaCh1OZXRHZXRD",
            "dXJyZW5jeUJhbGFuY2VSZXNwb25zZRIQCghDdXJyZW5jeRgBIAEoCRIPCgdC",
            "YWxhbmNlGAIgASgNEhYKDkRpc3BsYXlCYWxhbmNlGAMgASgJIj0KDk5ldENh",
            "cnRSZXF1ZXN0EhQKDENhcnRDb25maWdJZBgBIAEoBBIVCg1DYXJ0UXVhbGlm",
            "aWVyGAIgASgJIuoBCg5OZXRDYXJ0UHJvZHVjdBIRCglQcm9kdWN0SUQYASAB",
            "KAQSDAoETmFtZRgCIAEoCRILCgNTa3UYAyABKAkSFgoOUHJvZHVjdE9wdGlv",
            "bnMYBCABKAkSDAoEVHlwZRgFIAEoCRIQCghJbWFnZVVSTBgGIAEoCRIRCglC",
            "YXNlUHJpY2UYByABKA0SGAoQRGlzcGxheUJhc2VQcmljZRgIIAEoCRINCgVQ",
            "cmljZRgJIAEoDRIUCgxEaXNwbGF5UHJpY2UYCiABKAkSCwoDUXR5GAsgASgN",
            "EhMKC0NyZWF0ZWRUaW1lGAwgASgEIoYDCg9OZXRDYXJ0UmVzcG9uc2USEgoK",
            "Q3VzdG9tZXJJRBgBIAEoAxIRCglRdWFsaWZpZXIYAiABKAkSFAoMQ2FydENv",
            "bmZpZ0lEGAMgASgEEhAKCFN1YnRvdGFsGAQgASgNEhcKD0Rpc3BsYXlTdWJU",
            "b3RhbBgFIAEoCRITCgtDYWxjZWRUb3RhbBgGIAEoDRIaChJEaXNwbGF5Q2Fs",
            "Y2VkVG90YWwYByABKAkSEwoLQ3JlYXRlZFRpbWUYCCABKAQSGAoQTGFzdE1v",
            "ZGlmaWVkVGltZRgJIAEoBBIUCgxTYWxlc1ZlcnNpb24YCiABKA0SNAoIUHJv",
            "ZHVjdHMYCyADKAsyIi5Bc3RyYS5OZXQuTWVzc2FnZXMuTmV0Q2FydFByb2R1",
            "Y3QSEAoIQ3VycmVuY3kYDCABKAkSPAoPVmFsaWRDdXJyZW5jaWVzGA0gAygL",
            "MiMuQXN0cmEuTmV0Lk1lc3NhZ2VzLk5ldENhcnRDdXJyZW5jeRIPCgdJc0Vt",
            "cHR5GA4gASgIIlQKE05ldFNldHVwQ2FydFJlcXVlc3QSFAoMQ2FydENvbmZp",
            "Z0lkGAEgASgEEhUKDUNhcnRRdWFsaWZpZXIYAiABKAkSEAoIQ3VycmVuY3kY",
            "AyABKAkiaQoTTmV0QWRkVG9DYXJ0UmVxdWVzdBIUCgxDYXJ0Q29uZmlnSWQY",
            "ASABKAQSEQoJUHJvZHVjdElkGAIgASgEEhIKClByb2R1Y3RRdHkYAyABKA0S",
            "FQoNQ2FydFF1YWxpZmllchgEIAEoCSJyChhOZXRSZW1vdmVGcm9tQ2FydFJl",
            "cXVlc3QSFAoMQ2FydENvbmZpZ0lkGAEgASgEEhEKCVByb2R1Y3RJZBgCIAEo",
            "BBIWCg5Qcm9kdWN0T3B0aW9ucxgDIAEoCRIVCg1DYXJ0UXVhbGlmaWVyGAQg",
            "ASgJIoIBChROZXRVcGRhdGVDYXJ0UmVxdWVzdBIUCgxDYXJ0Q29uZmlnSWQY",
            "ASABKAQSEQoJUHJvZHVjdElkGAIgASgEEhYKDlByb2R1Y3RPcHRpb25zGAMg",
            "ASgJEhIKClByb2R1Y3RRdHkYBCABKA0SFQoNQ2FydFF1YWxpZmllchgFIAEo",
            "CSJ0ChZOZXRDaGVja091dEluaXRSZXF1ZXN0EhQKDENhcnRDb25maWdJZBgB",
            "IAEoBBIVCg1DYXJ0UXVhbGlmaWVyGAIgASgJEhgKEEJpbGxpbmdBZGRyZXNz",
            "SUQYAyABKAQSEwoLQmFsYW5jZVVzZWQYBCABKAQiRQoPTmV0Q2hlY2tPdXRU",
            "eXBlEgwKBFR5cGUYASABKAkSDwoHVGF4YWJsZRgCIAEoCBITCgtDVlZSZXF1",
            "aXJlZBgDIAEoCCLDAwoPTmV0Q2hlY2tPdXREYXRhEhEKCUFkZHJlc3NJRBgB",
            "IAEoBBI6Cg1DaGVja291dFR5cGVzGAIgAygLMiMuQXN0cmEuTmV0Lk1lc3Nh",
            "Z2VzLk5ldENoZWNrT3V0VHlwZRIQCghDdXJyZW5jeRgDIAEoCRIXCg9DdXJy",
            "ZW5jeUJhbGFuY2UYBCABKA0SHgoWRGlzcGxheUN1cnJlbmN5QmFsYW5jZRgF",
            "IAEoCRITCgtVc2VkQmFsYW5jZRgGIAEoDRIaChJEaXNwbGF5VXNlZEJhbGFu",
            "Y2UYByABKAkSFQoNQ2FuVXNlQmFsYW5jZRgIIAEoCBIQCghTdWJUb3RhbBgJ",
            "IAEoDRIXCg9EaXNwbGF5U3ViVG90YWwYCiABKAkSFwoPRGlzY291bnRlZFRv",
            "dGFsGAsgASgNEh4KFkRpc3BsYXlEaXNjb3VudGVkVG90YWwYDCABKAkSCwoD",
            "VGF4GA0gASgNEhIKCkRpc3BsYXlUYXgYDiABKAkSGQoRR3JhbmRUb3RhbFdp",
            "dGhUYXgYDyABKA0SIAoYRGlzcGxheUdyYW5kVG90YWxXaXRoVGF4GBAgASgJ",
            "EgwKBEhhc2gYESABKAkizgEKF05ldENoZWNrT3V0SW5pdFJlc3BvbnNlEkUK",
            "DkNoZWNrT3V0U3RhdHVzGAEgASgOMi0uQXN0cmEuTmV0Lk1lc3NhZ2VzLk5l",
            "dENoZWNrT3V0SW5pdFN0YXR1c1R5cGUSMQoEQ2FydBgCIAEoCzIjLkFzdHJh",
            "Lk5ldC5NZXNzYWdlcy5OZXRDYXJ0UmVzcG9uc2USOQoMQ2hlY2tvdXREYXRh",
            "GAMgASgLMiMuQXN0cmEuTmV0Lk1lc3NhZ2VzLk5ldENoZWNrT3V0RGF0YSLT",
            "AQoSTmV0Q2hlY2tPdXRSZXF1ZXN0EhgKEEJpbGxpbmdQcm9maWxlSWQYASAB",
            "KAkSFAoMQ2FydENvbmZpZ0lkGAIgASgEEhUKDUNhcnRRdWFsaWZpZXIYAyAB",
            "KAkSFAoMQ2hlY2tPdXRUeXBlGAQgASgJEgwKBEhhc2gYBSABKAkSEgoKR3Jh",
            "bmRUb3RhbBgGIAEoBBITCgtCYWxhbmNlVXNlZBgHIAEoDRILCgNDVlYYCCAB",
            "KAkSHAoUU3VwcHJlc3NFbWFpbFJlY2VpcHQYCSABKAgihgEKE05ldENoZWNr",
            "T3V0UmVzcG9uc2USDwoHU3VjY2VzcxgBIAEoCBIKCgJpZBgCIAEoCRITCgtP",
            "cmRlclN0YXR1cxgDIAEoDRIWCg5PcmRlclN0YXR1c1N0chgEIAEoCRIPCgdO",
            "ZXh0VVJMGAUgASgJEhQKDENoZWNrb3V0VHlwZRgGIAEoCSLPAQoaTmV0Q2hl",
            "Y2tPdXRTdWNjZXNzUmVzcG9uc2USCgoCSUQYASABKAkSEwoLT3JkZXJTdGF0",
            "dXMYAiABKAkSFQoNUHJvZHVjdElETGlzdBgDIAMoBBIQCghTdWJUb3RhbBgE",
            "IAEoDRIXCg9EaXNwbGF5U3ViVG90YWwYBSABKAkSCwoDVGF4GAYgASgNEhIK",
            "CkRpc3BsYXlUYXgYByABKAkSEgoKR3JhbmRUb3RhbBgIIAEoDRIZChFEaXNw",
            "bGF5R3JhbmRUb3RhbBgJIAEoCSK1AgoPTmV0VHJhY2tSZXF1ZXN0Eg0KBUFw",
            "cElkGAEgASgJEhIKCkFwcFZlcnNpb24YAyABKAkSEgoKU0RLVmVyc2lvbhgE",
            "IAEoCRIRCglTZXNzaW9uSWQYDCABKAkSDgoGQWN0aW9uGAUgASgJEhEKCVN1",
            "YkFjdGlvbhgGIAEoCRIRCglQcmltYXJ5SWQYByABKAkSEwoLU2Vjb25kYXJ5",
            "SWQYCCABKAkSDwoHTWVhc3VyZRgJIAEoAxISCgpTdWJNZWFzdXJlGAogASgD",
            "EjsKBERhdGEYCyADKAsyLS5Bc3RyYS5OZXQuTWVzc2FnZXMuTmV0VHJhY2tS",
            "ZXF1ZXN0LkRhdGFFbnRyeRorCglEYXRhRW50cnkSCwoDa2V5GAEgASgJEg0K",
            "BXZhbHVlGAIgASgJOgI4ASJcChxOZXRHZXRQdXJjaGFzZWRQcm9kdWN0c0Fz",
            "c2V0EgwKBGd1aWQYASABKAkSDAoEbmFtZRgCIAEoCRIRCgl0aHVtYm5haWwY",
            "AyABKAkSDQoFbXRpbWUYBCABKAQicgofTmV0R2V0UHVyY2hhc2VkUHJvZHVj",
            "dHNSZXNwb25zZRINCgVjb3VudBgBIAEoDRJACgZhc3NldHMYAiADKAsyMC5B",
            "c3RyYS5OZXQuTWVzc2FnZXMuTmV0R2V0UHVyY2hhc2VkUHJvZHVjdHNBc3Nl",
            "dCJSChFOZXRXaG9BbUlSZXNwb25zZRIRCglwZXJzb25faWQYASABKAkSDgoG",
            "aGFuZGxlGAIgASgJEg0KBWVtYWlsGAMgASgJEgsKA2FnZRgEIAEoDSpBChlO",
            "ZXRDaGVja091dEluaXRTdGF0dXNUeXBlEgsKB1NVQ0NFU1MQABIXChNOT1Rf",
            "RU5PVUdIX0NVUlJFTkNZEAFiBnByb3RvMw=="));
      // FromGeneratedCode parses the bytes and resolves imports from the empty dependency array,
      // so every type a field refers to must be defined in these same bytes. It then binds CLR
      // types by position. The first array lists the enum types in declaration order. Each message
      // entry gives its class, its static Parser and its property names in field order. For
      // example, NetSetAppRequest's first field maps to AppId and its second to SecretKey. The
      // null arguments stand for no oneofs, nested enums or extensions. Where the last argument is
      // an array holding a single null, the message has one nested message type with no class of
      // its own, the shape Google.Protobuf uses for map entries.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::Bradaza.Net.Messages.NetCheckOutInitStatusType), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetIDRequest), global::Bradaza.Net.Messages.NetIDRequest.Parser, new[]{ "ID" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetStringRequest), global::Bradaza.Net.Messages.NetStringRequest.Parser, new[]{ "ID" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetListIDRequest), global::Bradaza.Net.Messages.NetListIDRequest.Parser, new[]{ "IDs" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetSetAppRequest), global::Bradaza.Net.Messages.NetSetAppRequest.Parser, new[]{ "AppId", "SecretKey" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetCartCurrency), global::Bradaza.Net.Messages.NetCartCurrency.Parser, new[]{ "Currency", "Name", "Symbol", "DecimalPoints", "IsVirtual" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetCartConfig), global::Bradaza.Net.Messages.NetCartConfig.Parser, new[]{ "ID", "Name", "Tags", "AcceptedCurrency", "RootCategoryID" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetGetAppInfoResponse), global::Bradaza.Net.Messages.NetGetAppInfoResponse.Parser, new[]{ "CartConfigs", "AssetCategoryID", "Currencies" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetFullCategory), global::Bradaza.Net.Messages.NetFullCategory.Parser, new[]{ "ID", "ParentIDs", "ProductIDs", "ChildCategoryIDs", "IsRoot", "Title", "Active", "VisibleInMenu" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetGetCategoryFullResponse), global::Bradaza.Net.Messages.NetGetCategoryFullResponse.Parser, new[]{ "Categories" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetGetCategoryDetailResponse), global::Bradaza.Net.Messages.NetGetCategoryDetailResponse.Parser, new[]{ "ID", "Title", "Active", "ShowBanners", "ShowSuggested", "ChildCategoryIDs", "ProductIDs" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetProductPrice), global::Bradaza.Net.Messages.NetProductPrice.Parser, new[]{ "Price", "DisplayPrice", "Currency", "Taxable" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetGetProductSlabResponse), global::Bradaza.Net.Messages.NetGetProductSlabResponse.Parser, new[]{ "ID", "Name", "SKU", "Prices", "URL", "Type", "ImageURL", "Image", "Tags", "Hash" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetGetSlabsByIdResponse), global::Bradaza.Net.Messages.NetGetSlabsByIdResponse.Parser, new[]{ "Slabs" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetAssetProductDetails), global::Bradaza.Net.Messages.NetAssetProductDetails.Parser, new[]{ "ID", "AssetGUIDs", "MinPrices" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetVirtualCurrencyProductDetails), global::Bradaza.Net.Messages.NetVirtualCurrencyProductDetails.Parser, new[]{ "ID", "Currency", "Amount" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetGetProductDetailResponse), global::Bradaza.Net.Messages.NetGetProductDetailResponse.Parser, new[]{ "ID", "Name", "SKU", "Type", "Prices", "Active", "URL", "VariablePrice", "IsBundle", "SubProductIds", "BundlePrice", "HasStock", "StockNum", "Description", "Tags", "CreatedTime", "ImageURLs", "VirtualCurrencyTypeDetails", "AssetTypeDetails" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetGetProductsByIdResponse), global::Bradaza.Net.Messages.NetGetProductsByIdResponse.Parser, new[]{ "Products" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetGetProductsByAssetsRequest), global::Bradaza.Net.Messages.NetGetProductsByAssetsRequest.Parser, new[]{ "GUIDS" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.ListOfIDs), global::Bradaza.Net.Messages.ListOfIDs.Parser, new[]{ "Values" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetGetProductsByAssetsResponse), global::Bradaza.Net.Messages.NetGetProductsByAssetsResponse.Parser, new[]{ "GUIDS" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.ListOfGUIDs), global::Bradaza.Net.Messages.ListOfGUIDs.Parser, new[]{ "Values" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetGetAssetsByProductsResponse), global::Bradaza.Net.Messages.NetGetAssetsByProductsResponse.Parser, new[]{ "Ids" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetBillingProfile), global::Bradaza.Net.Messages.NetBillingProfile.Parser, new[]{ "CustomerID", "ID", "LastFour", "ExpMonth", "ExpYear", "CardType", "AddressID", "IsDefault" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetGetBillingListResponse), global::Bradaza.Net.Messages.NetGetBillingListResponse.Parser, new[]{ "CardProfiles" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetAddBillingRequest), global::Bradaza.Net.Messages.NetAddBillingRequest.Parser, new[]{ "CardNum", "CardExpMonth", "CardExpYear", "CardCCV", "FirstName", "LastName", "Address", "City", "State", "Zip", "Country", "PhoneNumber", "IsDefault" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetAddBillingResponse), global::Bradaza.Net.Messages.NetAddBillingResponse.Parser, new[]{ "BillingProfileID", "BillingAddressID" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetGetCurrencyBalanceResponse), global::Bradaza.Net.Messages.NetGetCurrencyBalanceResponse.Parser, new[]{ "Currency", "Balance", "DisplayBalance" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetCartRequest), global::Bradaza.Net.Messages.NetCartRequest.Parser, new[]{ "CartConfigId", "CartQualifier" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetCartProduct), global::Bradaza.Net.Messages.NetCartProduct.Parser, new[]{ "ProductID", "Name", "Sku", "ProductOptions", "Type", "ImageURL", "BasePrice", "DisplayBasePrice", "Price", "DisplayPrice", "Qty", "CreatedTime" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetCartResponse), global::Bradaza.Net.Messages.NetCartResponse.Parser, new[]{ "CustomerID", "Qualifier", "CartConfigID", "Subtotal", "DisplaySubTotal", "CalcedTotal", "DisplayCalcedTotal", "CreatedTime", "LastModifiedTime", "SalesVersion", "Products", "Currency", "ValidCurrencies", "IsEmpty" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetSetupCartRequest), global::Bradaza.Net.Messages.NetSetupCartRequest.Parser, new[]{ "CartConfigId", "CartQualifier", "Currency" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetAddToCartRequest), global::Bradaza.Net.Messages.NetAddToCartRequest.Parser, new[]{ "CartConfigId", "ProductId", "ProductQty", "CartQualifier" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetRemoveFromCartRequest), global::Bradaza.Net.Messages.NetRemoveFromCartRequest.Parser, new[]{ "CartConfigId", "ProductId", "ProductOptions", "CartQualifier" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetUpdateCartRequest), global::Bradaza.Net.Messages.NetUpdateCartRequest.Parser, new[]{ "CartConfigId", "ProductId", "ProductOptions", "ProductQty", "CartQualifier" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetCheckOutInitRequest), global::Bradaza.Net.Messages.NetCheckOutInitRequest.Parser, new[]{ "CartConfigId", "CartQualifier", "BillingAddressID", "BalanceUsed" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetCheckOutType), global::Bradaza.Net.Messages.NetCheckOutType.Parser, new[]{ "Type", "Taxable", "CVVRequired" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetCheckOutData), global::Bradaza.Net.Messages.NetCheckOutData.Parser, new[]{ "AddressID", "CheckoutTypes", "Currency", "CurrencyBalance", "DisplayCurrencyBalance", "UsedBalance", "DisplayUsedBalance", "CanUseBalance", "SubTotal", "DisplaySubTotal", "DiscountedTotal", "DisplayDiscountedTotal", "Tax", "DisplayTax", "GrandTotalWithTax", "DisplayGrandTotalWithTax", "Hash" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetCheckOutInitResponse), global::Bradaza.Net.Messages.NetCheckOutInitResponse.Parser, new[]{ "CheckOutStatus", "Cart", "CheckoutData" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetCheckOutRequest), global::Bradaza.Net.Messages.NetCheckOutRequest.Parser, new[]{ "BillingProfileId", "CartConfigId", "CartQualifier", "CheckOutType", "Hash", "GrandTotal", "BalanceUsed", "CVV", "SuppressEmailReceipt" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetCheckOutResponse), global::Bradaza.Net.Messages.NetCheckOutResponse.Parser, new[]{ "Success", "Id", "OrderStatus", "OrderStatusStr", "NextURL", "CheckoutType" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetCheckOutSuccessResponse), global::Bradaza.Net.Messages.NetCheckOutSuccessResponse.Parser, new[]{ "ID", "OrderStatus", "ProductIDList", "SubTotal", "DisplaySubTotal", "Tax", "DisplayTax", "GrandTotal", "DisplayGrandTotal" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetTrackRequest), global::Bradaza.Net.Messages.NetTrackRequest.Parser, new[]{ "AppId", "AppVersion", "SDKVersion", "SessionId", "Action", "SubAction", "PrimaryId", "SecondaryId", "Measure", "SubMeasure", "Data" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetGetPurchasedProductsAsset), global::Bradaza.Net.Messages.NetGetPurchasedProductsAsset.Parser, new[]{ "Guid", "Name", "Thumbnail", "Mtime" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetGetPurchasedProductsResponse), global::Bradaza.Net.Messages.NetGetPurchasedProductsResponse.Parser, new[]{ "Count", "Assets" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Net.Messages.NetWhoAmIResponse), global::Bradaza.Net.Messages.NetWhoAmIResponse.Parser, new[]{ "PersonId", "Handle", "Email", "Age" }, null, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
