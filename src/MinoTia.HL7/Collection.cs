/*
 * A List<T> under another name; it adds no members.
 */
using System.Collections.Generic;

namespace MinoTia.Types
{
    public class Collection<T> : List<T>
    {
    }
}
