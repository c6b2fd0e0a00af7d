// Stand-in for the link between a Blazorise Select and its SelectItems: the items' values it chooses from.
namespace Blazorise;

public interface ISelect
{
    void Add(object? item);

    void Remove(object? item);
}
