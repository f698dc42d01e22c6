/*
 * Joins header values into one string separated by ", ".
 */
using System.Collections.Generic;
using System.Text;

static class HeaderValues
{
    public static string JoinValues(IEnumerable<string> values)
    {
        StringBuilder combinedValue = new StringBuilder();

        foreach (var value in values)
        {
            combinedValue.Append(value);
            combinedValue.Append(", ");
        }
        // Trims the separator after the last value; ["a","b"] gives "a, b", and no values gives
        // "".
        if (combinedValue.Length > 0) combinedValue.Remove(combinedValue.Length - 2, 2);
        return combinedValue.ToString();
    }
}
