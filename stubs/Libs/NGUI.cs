// Replacement for NGUI's ByteReader and BetterList<T> (Tasharen): own small CSV reader and list as MyLocalize uses them.
using System.Text;

/// <summary>A growable list exposing its item count as the field size.</summary>
public partial class BetterList<T>
{
    public T[] buffer = new T[4];
    public int size;

    public T this[int i]
    {
        get => buffer[i];
        set => buffer[i] = value;
    }

    public void Add(T item)
    {
        if (size == buffer.Length) System.Array.Resize(ref buffer, size * 2);
        buffer[size++] = item;
    }
}

/// <summary>Reads UTF-8 text (BOM skipped) one CSV record at a time.</summary>
public partial class ByteReader
{
    readonly string mText;
    int mOffset;

    public ByteReader(byte[] bytes)
    {
        mText = bytes == null ? "" : Encoding.UTF8.GetString(bytes);
        if (mText.Length > 0 && mText[0] == '\uFEFF') mOffset = 1;
    }

    public bool canRead => mOffset < mText.Length;

    /// <summary>
    /// The next record's fields, or null at the end. Quoted fields may hold commas and line breaks;
    /// "" inside quotes is one quote. A record ends at an unquoted \n (a \r before it is dropped).
    /// </summary>
    public BetterList<string> ReadCSV()
    {
        if (!canRead) return null;
        var list = new BetterList<string>();
        var field = new StringBuilder();
        bool quoted = false;
        while (mOffset < mText.Length)
        {
            char c = mText[mOffset++];
            if (quoted)
            {
                if (c != '"') field.Append(c);
                else if (mOffset < mText.Length && mText[mOffset] == '"') { field.Append('"'); mOffset++; }
                else quoted = false;
            }
            else if (c == '"') quoted = true;
            else if (c == ',') { list.Add(field.ToString()); field.Clear(); }
            else if (c == '\n') break;
            else if (c == '\r' && mOffset < mText.Length && mText[mOffset] == '\n') { }
            else field.Append(c);
        }
        list.Add(field.ToString());
        return list;
    }
}
