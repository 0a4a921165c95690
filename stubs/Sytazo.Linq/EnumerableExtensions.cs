// Stand-in for the maker's Sytazo.Linq library (not in this repo): LINQ helpers.
namespace Sytazo.Linq;

public static class EnumerableExtensions
{
    /// <summary>
    /// The index of the first item that matches, or -1 when none does.
    /// </summary>
    public static int FirstIndexOf<T>(this IEnumerable<T> source, Func<T, bool> predicate)
    {
        var index = 0;
        foreach (var item in source)
        {
            if (predicate(item))
                return index;
            index++;
        }

        return -1;
    }
}
