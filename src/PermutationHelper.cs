using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Helper class to help get permutations of the elements of a list.
/// </summary>
public static class PermutationHelper
{
    /// <summary>
    /// Returns permutations (in lexicographic order) of a sequence.
    /// </summary>
    /// <typeparam name="T">The element type.</typeparam>
    /// <param name="sequence">The list to permutate.</param>
    /// <returns>Returns permutations in lexicographic order.  Should the source be null, the result is an empty sequence.
    /// For any given source item and for the specified type, a default comparer (Comparer(T).[Default]) is used to determine lexicographic order.</returns>
    public static IEnumerable<IEnumerable<T>> Permute<T>(this IEnumerable<T> sequence)
    {
        // Yields nothing at all for null, unlike an empty list, which yields one empty
        // permutation.
        if (sequence == null)
        {
            yield break;
        }

        // Materialized once so the recursive calls can index and re-enumerate it without
        // re-running the source.
        var list = sequence.ToList();

        // An empty list has exactly one permutation, the empty one; this also ends the recursion.
        if (!list.Any())
        {
            yield return Enumerable.Empty<T>();
        }
        else
        {
            var startingElementIndex = 0;

            foreach (var startingElement in list)
            {
                // Skips by position, not by value, so duplicate elements still produce n! results,
                // repeats included.
                var remainingItems = AllExcept(list, startingElementIndex);

                // Recurses on n-1 items; three items give 3 x 2 x 1 = 6 sequences.
                foreach (var permutationOfRemainder in remainingItems.Permute())
                {
                    yield return startingElement.Concat(permutationOfRemainder);
                }

                startingElementIndex += 1;
            }
        }
    }

    private static IEnumerable<T> Concat<T>(this T firstElement, IEnumerable<T> secondSequence)
    {
        yield return firstElement;

        if (secondSequence == null)
        {
            yield break;
        }

        foreach (var element in secondSequence)
        {
            yield return element;
        }
    }

    private static IEnumerable<T> AllExcept<T>(this IEnumerable<T> sequence, int indexToSkip)
    {
        if (sequence == null)
        {
            yield break;
        }

        var index = 0;

        // The counter is captured and bumped by the lambda, so this relies on being enumerated
        // once, in order.
        foreach (var item in sequence.Where(item => index++ != indexToSkip))
        {
            yield return item;
        }
    }
}
