using System.Collections.Generic;
using System.Linq;

namespace ObvaVex.Utils;

public static class Extensions
{
    /// <summary>
    /// The filter does the work at run time; the ! only tells the compiler the remaining items are
    /// not null.
    /// </summary>
    public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T?> source) where T : class =>
        source.Where(item => item is not null)!;
}
