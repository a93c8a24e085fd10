/*
 * Writes a full-memory dump of the running process into a file through the dbghelp native
 * function. A false return becomes a Win32Exception built from the last error code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace PhotoInsightCore
{
   public static class MiniDump
   {
      private const int MiniDumpWithFullMemory = 2;

      [DllImport("dbghelp.dll", SetLastError = true)]
      private static extern bool MiniDumpWriteDump(IntPtr process, int processId, IntPtr file, int dumpType, IntPtr exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);

      /// <summary>
      /// Writes a dump of this process (Windows only: dbghelp).
      /// </summary>
      public static void CreateMiniDump(string fileName)
      {
         using (var process = Process.GetCurrentProcess())
         using (var file = new FileStream(fileName, FileMode.Create, FileAccess.Write))
         {
            // The file stream must stay open until the call returns, because only its raw handle
            // is passed. FileMode.Create overwrites an existing dump.
            if (!MiniDumpWriteDump(process.Handle, process.Id, file.SafeFileHandle.DangerousGetHandle(), MiniDumpWithFullMemory, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero))
            {
               throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            }
         }
      }
   }
}
