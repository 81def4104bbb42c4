using System.Text;

namespace BeeldKist.Bible;

/// <summary>
/// Restores Hebrew text stored in visual (left-to-right) order to normal reading order.
/// </summary>
static class Hebrew
{
    /// <summary>
    /// Only the base letters alef to tav start a cluster; points before the first letter of a word
    /// are dropped.
    /// </summary>
    static bool IsLetter(char c) => c is >= '\u05D0' and <= '\u05EA';

    /// <summary>
    /// Dagesh, rafe and the shin and sin dots follow their letter in visual order and must stay
    /// after it when the clusters are reversed.
    /// </summary>
    static bool StaysWithLetter(char c) => c is '\u05BC' or '\u05BF' or '\u05C1' or '\u05C2';

    public static string FromVisualOrder(string visual)
    {
        var clusters = new List<string>();
        var cluster = new StringBuilder();

        for (int i = 0; i < visual.Length; i++)
        {
            char c = visual[i];
            if (IsLetter(c))
            {
                cluster.Clear().Append(c);
                while (i + 1 < visual.Length && StaysWithLetter(visual[i + 1]))
                    cluster.Append(visual[++i]);
                clusters.Add(cluster.ToString());
            }
            else
            {
                clusters.Add(c.ToString());         // space, verse number, punctuation
            }
        }
        // Reversing whole clusters instead of characters keeps each mark behind its own letter.
        clusters.Reverse();
        return string.Concat(clusters);
    }
}
