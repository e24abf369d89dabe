using System.Runtime.InteropServices;

namespace TalroRio.Horizon.Application.Services.GameSession;

/// <summary>
/// Finds children through a Toolhelp process snapshot, which names each process's parent id.
/// </summary>
public class WindowsProcessTracker(ILoggingService logger) : ProcessTracker(logger)
{
    /// <summary>
    /// Asks the snapshot for the process list only.
    /// </summary>
    private const uint SnapProcess = 0x2;

    protected override IEnumerable<int> GetChildProcessIds(int parentId)
    {
        var children = new List<int>();
        var snapshot = CreateToolhelp32Snapshot(SnapProcess, 0);
        // -1 is the invalid handle value. A failed snapshot yields no children for this poll.
        if (snapshot == -1) return children;
        try
        {
            // Size must match the struct before the first call, or the enumeration returns
            // nothing.
            var entry = new ProcessEntry { Size = (uint)Marshal.SizeOf<ProcessEntry>() };
            for (var found = Process32FirstW(snapshot, ref entry); found; found = Process32NextW(snapshot, ref entry))
                if (entry.ParentProcessId == parentId) children.Add((int)entry.ProcessId);
        }
        finally
        {
            // Runs even if enumeration throws, so the snapshot handle is always closed.
            CloseHandle(snapshot);
        }
        return children;
    }

    /// <summary>
    /// Field order, types and the Unicode 260-char name must match the native process entry.
    /// Changing any of them changes Size and misreads every field after it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct ProcessEntry
    {
        public uint Size;
        public uint Usage;
        public uint ProcessId;
        public nint DefaultHeapId;
        public uint ModuleId;
        public uint Threads;
        public uint ParentProcessId;
        public int PriorityClassBase;
        public uint Flags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string ExeFile;
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern nint CreateToolhelp32Snapshot(uint flags, uint processId);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern bool Process32FirstW(nint snapshot, ref ProcessEntry entry);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern bool Process32NextW(nint snapshot, ref ProcessEntry entry);

    [DllImport("kernel32.dll")]
    private static extern bool CloseHandle(nint handle);
}
