namespace BeeldKist.Bible;

/// <summary>
/// Two-level index over a module file.
///
/// A primary entry tells where a book or chapter starts, a secondary entry gives a
/// position relative to it. Entries are grouped in blocks of 32: each block starts
/// with a 3-byte offset, followed by the lengths of its entries.
/// </summary>
sealed class OlbIndex
{
    /// <summary>
    /// Each block holds 32 entries after its 3-byte start offset, so block sizes 35, 51 and 67
    /// stand for 1-byte, 12-bit and 2-byte lengths.
    /// </summary>
    const int EntriesPerBlock = 32;

    readonly int _primary, _secondary, _block;

    public byte[] Data { get; }
    public int Size { get; }

    public OlbIndex(string path)
    {
        Data = File.ReadAllBytes(path);

        // A zero first word marks the old layout, in which every entry is a 4-byte absolute
        // offset.
        if (Bin.I32(Data, 0) == 0)
        {
            // old format: 4-byte absolute offsets, no sizes
            _primary = 4; _block = 4;
            // The table holds one more boundary than entries: the last entry ends at the last one.
            Size = Data.Length / 4 - 1;
            return;
        }

        _primary = Data[1];                             // primary entry size
        _secondary = Data[2];                           // secondary entry size
        _block = _primary + _secondary;

        int hint = Bin.U16(Data, 3);
        // The 16-bit count at byte 3 wins; if it is zero, the 32-bit count at byte 9 is used, and
        // if both are zero the count is taken from the file length, leaving out the first block.
        Size = hint != 0 ? hint : Bin.I32(Data, 9);
        if (Size == 0)
            Size = (Data.Length / _block - 1) * EntriesPerBlock;
    }

    /// <summary>
    /// Returns where the block holding the entry at the given 1-based index starts in Data;
    /// position gets the entry's slot within that block.
    /// </summary>
    public int Locate(int index, out int position)
    {
        index--;
        position = index % EntriesPerBlock;
        // Block 0 holds the header, so index 33 gives position 0 and returns 2 * _block.
        return (index / EntriesPerBlock + 1) * _block;
    }

    /// <summary>Primary index entry: (absolute offset, length) of a book or chapter.</summary>
    public (int position, int length) Primary(int index) =>
        Entry(index, _primary, 0);

    /// <summary>Secondary index entry: (offset from the book's or chapter's start, length).</summary>
    public (int position, int length) Secondary(int index) =>
        Entry(index, _secondary, _primary);

    (int position, int length) Entry(int index, int entrySize, int extra)
    {
        if (index < 1 || index > Size)
            return (0, 0);

        if (entrySize == 4)                             // old format: absolute offsets
        {
            int start = Bin.I32(Data, (index - 1) * 4);
            // An entry's length is the next offset minus its own.
            return (start, Bin.I32(Data, index * 4) - start);
        }

        // Primary and secondary entries of the same block number sit next to each other; extra
        // skips past the primary part.
        int pos = Locate(index, out int skip) + extra;
        int p = Bin.I24(Data, pos);
        pos += 3;

        (int position, int length) result = (0, 0);

        switch (entrySize)
        {
            case 35:                                    // 3-byte offset, 1-byte lengths
                // An entry's offset is the block start plus the lengths of all entries before it;
                // the loop adds them up to the wanted slot.
                for (int i = 0; i <= skip; i++)
                {
                    p += result.length;
                    result.length = Data[pos++];
                }
                break;

            case 67:                                    // 3-byte offset, 2-byte lengths
                for (int i = 0; i <= skip; i++)
                {
                    p += result.length;
                    result.length = Bin.U16(Data, pos);
                    pos += 2;
                }
                break;

            // Three bytes hold two lengths: the first is byte 0 plus the low nibble of byte 1, the
            // second is the high nibble of byte 1 plus byte 2 shifted left by 4.
            case 51:                                    // 3-byte offset, 12-bit lengths, two in three bytes
                for (int i = skip; i >= 0; i--)
                {
                    p += result.length;
                    result.length = Data[pos] + ((Data[pos + 1] & 0x0F) << 8);
                    pos++;
                    // The extra decrement handles the second length of the pair, so each pass
                    // reads two entries.
                    if (i-- <= 0) break;

                    p += result.length;
                    result.length = (Data[pos] >> 4) + (Data[pos + 1] << 4);
                    pos += 2;
                }
                break;

            default:
                throw new InvalidDataException($"Onbekende indexgrootte {entrySize}");
        }

        result.position = p;
        return result;
    }
}

static class Bin
{
    public static int I24(byte[] b, int p) => b[p] | (b[p + 1] << 8) | (b[p + 2] << 16);
    public static int I32(byte[] b, int p) => BitConverter.ToInt32(b, p);
    public static int U16(byte[] b, int p) => b[p] | (b[p + 1] << 8);
}
