namespace Bradaza.Core
{
    /// <summary>
    /// Tells the serialisation callbacks whether they run inside an editor GUI draw, where
    /// Unity serialises objects for display and the work must be skipped.
    /// </summary>
    internal static class SerializationPreventer
    {
        /// <summary>
        /// True when a method named like "DrawEditor" is on the call stack (the same test as
        /// ReferencePool.ReferenceRecord.IsInGUI); always false outside the editor.
        /// </summary>
        public static bool InGUI()
        {
            var trace = new System.Diagnostics.StackTrace();
            for (int i = 0; i < trace.FrameCount; i++)
            {
                var method = trace.GetFrame(i).GetMethod();
                if (method != null && method.Name.Contains("DrawEditor"))
                    return true;
            }

            return false;
        }
    }
}
