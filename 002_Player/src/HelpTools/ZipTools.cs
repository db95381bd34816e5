using ICSharpCode.SharpZipLib.Zip;

namespace Player.HelpTools
{
    /// <summary>
    /// Zip packages (.dsis) with SharpZipLib.
    /// </summary>
    public class ZipTools
    {
        /// <summary>
        /// Extracts every entry under destDir, keeping the folders of the package; an entry that
        /// would land outside destDir is refused by SharpZipLib.
        /// </summary>
        public static void UnZip(string zipFile, string destDir)
        {
            new FastZip().ExtractZip(zipFile, destDir, null);
        }
    }
}
