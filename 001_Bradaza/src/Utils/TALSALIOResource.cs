/*
 * Declares a header interface with a file path, key arrays, positions, lengths and a flag, plus an
 * internal three-state SIDE enum.
 */
using UnityEngine;

namespace Bradaza.Utils {
  public interface TALSALIOResourceHeader {
    string FilePath { get; set; }
    string[] Keys { get; set; }
    string[] KeyTypes { get; set; }
    string[] KeyHeaders { get; set; }
    int[] Positions { get; set; }
    int[] Lengths { get; set; }
    int UtilityFlag { get; set; }
    string DirectoryPath { get; set; }
  }

  /// <summary>
  /// none is 0, so a SIDE that is never assigned reads as none.
  /// </summary>
  internal enum SIDE {
    none = 0,
    left = 1,
    right = 2,
  }


}
