/*
 * Holds four process-wide string-to-int lookups, null until other code assigns them.
 */
using System.Collections.Generic;

internal class NameIndexes
{
	internal static Dictionary<string, int> FirstIndex;
	internal static Dictionary<string, int> SecondIndex;
	internal static Dictionary<string, int> ThirdIndex;
	internal static Dictionary<string, int> FourthIndex;
}
