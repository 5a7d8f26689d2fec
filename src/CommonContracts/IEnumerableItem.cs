// Walks an item tree: the children of an item, or all items below it in depth-first order.
using System.Collections.Generic;

namespace Ellemex.Recode.CommonContracts
{
    public static class IEnumerableItem
    {
        public static IEnumerable<IItem> ImmediateChildren(this IItem item)
        {
            if (item == null)
                yield break;

            for (IItem child = item.FirstChild; child != null; child = child.Next)
            {
                yield return child;
            }
        }

        public static IEnumerable<IItem> Descendants(this IItem item)
        {
            foreach (IItem child in ImmediateChildren(item))
            {
                yield return child;

                foreach (IItem descendant in Descendants(child))
                {
                    yield return descendant;
                }
            }
        }
    }
}
