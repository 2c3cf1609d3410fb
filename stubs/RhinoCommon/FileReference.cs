// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. FileReference: plain data.
namespace Rhino.FileIO
{
    public class FileReference
    {
        private FileReference(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }

        public static FileReference CreateFromFullPath(string fullPath) => new FileReference(fullPath);
    }
}
