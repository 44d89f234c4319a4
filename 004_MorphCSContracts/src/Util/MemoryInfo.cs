namespace Morph.CSContracts.Util
{
    /// <summary>
    /// The computer's physical memory in bytes: the total and what is available now.
    /// </summary>
    public struct MemoryInfo
    {
        public ulong TotalPhys { get; set; }

        public ulong AvailPhys { get; set; }
    }
}
