namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// How a row record is written; each record keeps the format it was written in.
    /// </summary>
    public enum EncodingFormat : byte
    {
        Text,
        CompressText,
        Encrypted,
        CompressEncrypted
    }
}
