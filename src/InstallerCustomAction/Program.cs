/*
 * Points logging at the working directory or the temp folder and configures it before logging
 * anything. It then handles the first argument equal to /installcertificate, ignoring case, by
 * installing the certificate that signed this executable.
 */
using System;
using System.Reflection;
using Torritix.Asimov.Logger;

namespace InstallerCustomAction
{
    internal sealed class Program
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Program));
        
        private static bool ShouldLogInWorkingDirectory(string[] args)
        {
            foreach (var arg in args)
            {
                // Only key=value arguments with exactly one equals sign count. The first one whose
                // key is factory decides, so factory=TRUE gives true and factory=yes gives false.
                var parts = arg.Split( new[] { '=' });
                if (parts.Length == 2 && string.Compare(parts[0], "factory", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return 0 == string.Compare(parts[1], "true", StringComparison.OrdinalIgnoreCase);
                }
            }
            return false;
        }


        public static int Main(string[] args)
        {            
            Log.SetLogPathName(ShouldLogInWorkingDirectory(args));

            Log.Configure<Program>();
            _Logger.Info("Arguments: " + String.Join(" ", args));
            foreach (var action in args)
            {                               
                if (action.ToLower() == "/installcertificate")
                {
                    var theExecutingAssemblyPath = Assembly.GetExecutingAssembly().Location;
                    if (!Certificate.InstallCertFromBinary(theExecutingAssemblyPath))
                    {
                        // Exit code -1 reports a failed install, and the remaining arguments are
                        // never examined.
                        return -1;
                    }
                    return 0;
                }
            }      
            _Logger.Info("No supported action.");
            return 0;
        }
    }
}
