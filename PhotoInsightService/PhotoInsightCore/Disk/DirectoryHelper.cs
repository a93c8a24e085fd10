using System.IO;
using System.Linq;
using PhotoInsightCore.Properties;

namespace PhotoInsightCore.Disk
{
   public static class DirectoryHelper
   {
      /// <summary>
      /// The network shares that can't be reached; true when there are none.
      /// </summary>
      public static bool TryInitAccess(out string[] invalidAccesses)
      {
         invalidAccesses = Settings.Default.NetworkShares.Cast<string>().Where(x => !Directory.Exists(x)).ToArray();
         return invalidAccesses.Length == 0;
      }
   }
}
