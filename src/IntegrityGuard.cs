/// <summary>
/// Gives StringDecoder a key computed from this assembly's identity, so that its string table
/// reads only for the assembly it was made for.
/// </summary>
internal static class IntegrityGuard
{
    internal static long ComputeAssemblyKey()
    {
        // FNV-1a over the full name: name, version, culture and public key token.
        long key = unchecked((long)14695981039346656037UL);
        foreach (char c in typeof(IntegrityGuard).Assembly.FullName)
        {
            key = unchecked((key ^ c) * 1099511628211L);
        }
        return key;
    }
}
