/*
 * Starts the built exe under mono in fresh temp directories and reads the single
 * InstallerCustomAction_*.log it writes there. One test checks that logging depends on the first
 * factory argument; the other signs a copy of the exe with a new self-signed certificate and
 * checks that the certificate enters the LocalMachine "Torritix Trust" store once, then removes
 * it.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace InstallerCustomAction.Tests
{
    /// <summary>
    /// Starts the built exe with mono, as its users do.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// Path of the assembly that defines Log; it is started under mono and copied for signing.
        /// </summary>
        private static readonly string _Exe = typeof(Log).Assembly.Location;

        private static int Run(string directory, string fileName, string arguments)
        {
            var startInfo = new ProcessStartInfo(fileName, arguments)
            {
                WorkingDirectory = directory, UseShellExecute = false
            };
            // Waits with no timeout, and reads ExitCode before the process object is disposed.
            using (var process = Process.Start(startInfo))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Returns the lines of the log that the run wrote into the directory, and deletes it; null
        /// when it wrote none.
        /// </summary>
        private static string[] RunProgram(string directory, string arguments, int exitCode)
        {
            // SingleOrDefault throws if more than one log matches; deleting the log lets a later
            // run in the same directory be checked alone.
            Assert.Equal(exitCode, Run(directory, "mono", arguments));
            var log = Directory.GetFiles(directory, "InstallerCustomAction_*.log").SingleOrDefault();
            if (log == null)
            {
                return null;
            }
            var lines = File.ReadAllLines(log);
            File.Delete(log);
            return lines;
        }

        private static string NewDirectory()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        /// <summary>
        /// Thumbprints of the certificates in the store, used to compare it before and after a run.
        /// </summary>
        private static string[] StoredThumbprints()
        {
            var store = new X509Store("Torritix Trust", StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            var thumbprints = store.Certificates.Cast<X509Certificate2>().Select(cert => cert.Thumbprint).ToArray();
            store.Close();
            return thumbprints;
        }

        [Fact]
        public void LogsToTheWorkingDirectoryOnlyWhenTheFirstFactoryArgumentIsTrue()
        {
            var directory = NewDirectory();
            // TRUE in upper case still turns logging on.
            var lines = RunProgram(directory, "\"" + _Exe + "\" factory=TRUE", 0);
            // Each line must start with a bracketed timestamp of the yyyy-MM-dd HH:mm:ss shape and
            // the {Info @ Program} tag.
            const string prefix = @"^\[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\] \{Info @ Program\} ";
            Assert.Equal(2, lines.Length);
            Assert.Matches(prefix + "Arguments: factory=TRUE$", lines[0]);
            Assert.Matches(prefix + @"No supported action\.$", lines[1]);
            // The first factory argument decides: false then true writes no log, so RunProgram
            // returns null.
            Assert.Null(RunProgram(directory, "\"" + _Exe + "\" factory=false factory=true", 0));
            Directory.Delete(directory, true);
        }

        [Fact]
        public void InstallCertificateAddsTheSigningCertificateOfTheExeOnce()
        {
            var directory = NewDirectory();
            File.Copy(_Exe, Path.Combine(directory, "Signed.exe"));
            File.Copy(_Exe, Path.Combine(directory, "Unsigned.exe"));
            // Makes a self-signed certificate and key, wraps it as an spc, and signs only
            // Signed.exe with sha1; only the signing exit code is asserted.
            Run(directory, "makecert", "-r -n \"CN=Torritix Test\" -sv key.pvk cert.cer");
            Run(directory, "cert2spc", "cert.cer cert.spc");
            Assert.Equal(0, Run(directory, "signcode", "-spc cert.spc -v key.pvk -a sha1 Signed.exe"));
            var cert = new X509Certificate2(Path.Combine(directory, "cert.cer"));
            try
            {
                var before = StoredThumbprints();
                // The unsigned copy must exit with 255 and leave the store unchanged.
                RunProgram(directory, "Unsigned.exe factory=true /installcertificate", 255);
                Assert.Equal(before, StoredThumbprints());

                var lines = RunProgram(directory, "Signed.exe factory=true /installcertificate", 0);
                Assert.EndsWith("Successfully added the certificate to cert:LocalMachine\\Torritix Trust", lines.Last());
                // A second install finds the same certificate already stored and must not add
                // another; the store then holds its thumbprint once.
                lines = RunProgram(directory, "Signed.exe factory=true /installcertificate", 0);
                Assert.EndsWith("The local Cert matches the the extracted cert", lines.Last());
                Assert.Single(StoredThumbprints(), cert.Thumbprint);
            }
            finally
            {
                // Runs even when an assertion fails, so the next run starts without the test
                // certificate in the store.
                var store = new X509Store("Torritix Trust", StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                store.Remove(cert);
                store.Close();
                Directory.Delete(directory, true);
            }
        }
    }
}
