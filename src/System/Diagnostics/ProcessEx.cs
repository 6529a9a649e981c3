/*
 * Adds an extension that keeps only the system-wide file handles whose ProcessId equals this
 * process's Id.
 */
using System.Collections.Generic;
using System.Linq;
using Torritix.Asimov.FrameworkCore.Diagnostics;

namespace System.Diagnostics {
  public static class ProcessEx {
    public static IEnumerable<FileHandle> EnumerateFileHandles(this Process process) {
      return SystemResources.EnumerateFileHandles().Where(handle => handle.ProcessId == process.Id);
    }
  }
}
