/// <summary>
/// The tables and code builders Inflate decodes with: the fixed literal/length and distance trees,
/// the base values and extra-bit counts of length and distance symbols, the order code-length
/// code lengths arrive in, and canonical Huffman codes built from code lengths. A code is kept as
/// HuffmanCode: Code the code, Length its length in bits (0: the symbol is unused).
/// </summary>
internal static class HuffmanTables
{
    private static readonly int[] lengthBase = {
        3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31, 35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258 };
    private static readonly int[] lengthExtra = {
        0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 0 };

    /// <summary>Order of the code-length code lengths in a dynamic block header.</summary>
    internal static readonly int[] CodeLengthOrder = { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };

    /// <summary>Base distance of each distance symbol.</summary>
    internal static readonly int[] DistanceBase = {
        1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193, 257, 385, 513, 769, 1025, 1537, 2049, 3073,
        4097, 6145, 8193, 12289, 16385, 24577 };

    /// <summary>Extra bits read after each distance symbol.</summary>
    internal static readonly int[] DistanceExtra = {
        0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13 };

    /// <summary>The fixed trees: literals 0-143 in 8 bits, 144-255 in 9, 256-279 in 7, 280-287 in 8; 30 distances in 5.</summary>
    internal static readonly HuffmanTrees FixedTrees = Fixed();

    private static HuffmanTrees Fixed()
    {
        var literals = new HuffmanCode[288];
        for (int i = 0; i < literals.Length; i++)
        {
            literals[i].Length = i < 144 ? 8 : i < 256 ? 9 : i < 280 ? 7 : 8;
        }
        var distances = new HuffmanCode[30];
        for (int i = 0; i < distances.Length; i++)
        {
            distances[i].Length = 5;
        }
        AssignCodes(literals);
        AssignCodes(distances);
        return BuildTrees(literals, distances);
    }

    /// <summary>Base length and extra-bit count of a length symbol (257 to 285).</summary>
    internal static void LengthBaseAndExtra(int symbol, out int baseValue, out int extraBits)
    {
        baseValue = lengthBase[symbol - 257];
        extraBits = lengthExtra[symbol - 257];
    }

    /// <summary>Codes for the given code lengths, symbol i at index i.</summary>
    internal static HuffmanCode[] CodesFromLengths(int[] codeLengths)
    {
        var codes = new HuffmanCode[codeLengths.Length];
        for (int i = 0; i < codes.Length; i++)
        {
            codes[i].Length = codeLengths[i];
        }
        AssignCodes(codes);
        return codes;
    }

    /// <summary>
    /// Assigns the canonical codes in place from the lengths in Y: shorter codes first, and within a
    /// length in symbol order, each one more than the last.
    /// </summary>
    internal static void AssignCodes(HuffmanCode[] codes)
    {
        int maxLength = 0;
        foreach (var code in codes)
        {
            if (code.Length > maxLength) maxLength = code.Length;
        }
        var count = new int[maxLength + 1];
        foreach (var code in codes)
        {
            if (code.Length > 0) count[code.Length]++;
        }
        var next = new int[maxLength + 1];
        int value = 0;
        for (int bits = 1; bits <= maxLength; bits++)
        {
            value = (value + count[bits - 1]) << 1;
            next[bits] = value;
        }
        for (int i = 0; i < codes.Length; i++)
        {
            if (codes[i].Length > 0)
            {
                codes[i].Code = next[codes[i].Length]++;
            }
        }
    }

    internal static HuffmanTrees BuildTrees(HuffmanCode[] literalCodes, HuffmanCode[] distanceCodes)
    {
        return new HuffmanTrees { Literals = BuildTree(literalCodes), Distances = BuildTree(distanceCodes) };
    }

    /// <summary>
    /// The decoding tree of the codes: from the root, a code's bits from the most significant down,
    /// 1 to the right and 0 to the left, end at the symbol's leaf.
    /// </summary>
    internal static HuffmanNode BuildTree(HuffmanCode[] codes)
    {
        var root = new HuffmanNode();
        for (int symbol = 0; symbol < codes.Length; symbol++)
        {
            int length = codes[symbol].Length;
            if (length == 0) continue;
            var node = root;
            for (int bit = length - 1; bit >= 0; bit--)
            {
                bool right = ((codes[symbol].Code >> bit) & 1) != 0;
                var child = right ? node.Right : node.Left;
                if (child == null)
                {
                    child = new HuffmanNode();
                    if (right) node.Right = child; else node.Left = child;
                }
                node = child;
            }
            node.IsLeaf = true;
            node.Value = (ushort)symbol;
        }
        return root;
    }
}
