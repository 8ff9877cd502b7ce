/*
 * Names two checkout-start outcomes; Success is 0, the enum's default value, so a status that is
 * never assigned reads as success.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Bradaza.Net.Messages {

  public enum NetCheckOutInitStatusType {
    [pbr::OriginalName("SUCCESS")] Success = 0,
    [pbr::OriginalName("NOT_ENOUGH_CURRENCY")] NotEnoughCurrency = 1,
  }

}

#endregion Designer generated code
