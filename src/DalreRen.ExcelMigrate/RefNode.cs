/*
 * A weak map node that answers path and reference queries by forwarding them to the wrapped node,
 * which the setter can replace.
 */
namespace DalreRen.ExcelMigrate;

public class RefNode(IMapNode reference) : IMapNode
{
    public IMapNode Reference { get; set; } = reference;

    public string GetPath()
    {
        return Reference.GetPath();
    }

    public IEnumerable<IMapNode> GetReferences()
    {
        return Reference.GetReferences();
    }

    public bool IsStrong()
    {
        return false;
    }
}
