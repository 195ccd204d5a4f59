/*
 * A map node for a real file, holding its own path and an editable list of referenced nodes; it is
 * always strong.
 */
namespace DalreRen.ExcelMigrate;

public class PhysicalFileNode(string path) : IMapNode
{
    public string Path { get; init; } = path;
    public List<IMapNode> References { get; init; } = [];
    public string GetPath()
    {
        return Path;
    }
    public IEnumerable<IMapNode> GetReferences()
    {
        return References;
    }
    public bool IsStrong()
    {
        return true;
    }
}
