// Stand-in for Grasshopper's GH_IO serialization library, written for this project: the plug-in
// only names its namespace and serializes nothing.
namespace GH_IO.Serialization
{
    public interface GH_IWriter
    {
    }
}
