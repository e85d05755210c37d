/*
 * Runs the Cryptography and Networking calls that start other programs or read the registry. Real
 * openssl and curl are used to make their inputs and to check their outputs. Registry entries
 * written under the provider key are deleted in finally blocks, so a failed assert does not leave
 * them behind. Run starts a process, fails the test on a non-zero exit code and returns its
 * combined output. The signing and curl calls are wrapped in a 30-second Task wait, so a hung
 * child process fails the test instead of stalling the run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using BraroLin.DraleRa.NetworkConnector;
using BraroLin.DraleRa.NetworkConnector.Cryptography;
using Microsoft.Win32;
using StandInServer;
using Xunit;

namespace BraroLin.DraleRa.Tests
{
    /// <summary>
    /// The library's calls to Windows host programs, run against their stand-ins in stubs/.
    /// </summary>
    public class HostProgramTests
    {
        /// <summary>
        /// Registry path under HKLM where GetCryptoProviders reads provider entries; each subkey
        /// carries an Image Path value.
        /// </summary>
        private const string ProvidersKey = @"Software\Microsoft\Cryptography\Defaults\Provider";

        /// <summary>
        /// Standard output and standard error are returned joined, so a failed exit shows
        /// everything the program wrote as the assertion message.
        /// </summary>
        private static string Run(string file, string arguments)
        {
            var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, output);
            return output;
        }

        [Fact]
        public void ProvidersComeFromRegistry()
        {
            // All three entries get the same image path below.
            var names = new[] { "Crypto-Pro GOST R 34.10-2012 Test CSP", "Crypto-Pro GOST R 34.10-2012 Test Strong CSP", "Test RSA Provider" };
            using (var root = Registry.LocalMachine.CreateSubKey(ProvidersKey))
            {
                foreach (string name in names)
                    using (var key = root.CreateSubKey(name))
                        key.SetValue("Image Path", "/opt/cprocsp/lib/cpcsp.dll");
                try
                {
                    // Mono keeps registry key names in lower case; Windows keeps them as written.
                    var providers = Cryptography.GetCryptoProviders().Where(p => names.Contains(p.Name, StringComparer.OrdinalIgnoreCase)).ToList();
                    // The two GOST entries share one image path, so one of them is listed; the RSA one is not.
                    Assert.Contains("gost", providers.Single().Name.ToLowerInvariant());
                    Assert.Equal("/opt/cprocsp/lib/cpcsp.dll", providers.Single().ImagePath);
                }
                finally
                {
                    // Each key is removed even if an assert fails, since the registry outlives the
                    // test.
                    foreach (string name in names)
                        root.DeleteSubKeyTree(name);
                }
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SignsStringThroughCsptest(bool detached)
        {
            // openssl writes a throwaway self-signed RSA key and certificate into the csptest
            // folder of the working directory. A PEM named by the certificate's thumbprint,
            // certificate then key, is written beside them.
            string folder = Path.Combine(Directory.GetCurrentDirectory(), "csptest");
            string key = Path.Combine(folder, "signer.key"), cert = Path.Combine(folder, "signer.crt");
            Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -keyout \"{key}\" -out \"{cert}\" -subj /CN=LorvotiaLabelTest -days 1");
            string thumbprint = new X509Certificate2(cert).Thumbprint;
            File.WriteAllText(Path.Combine(folder, thumbprint + ".pem"), File.ReadAllText(cert) + File.ReadAllText(key));

            // The provider is taken as listed, its name in lower case under Mono.
            const string name = "Crypto-Pro GOST R 34.10-2012 Cryptographic Service Provider";
            using (var root = Registry.LocalMachine.CreateSubKey(ProvidersKey))
            using (var entry = root.CreateSubKey(name))
                entry.SetValue("Image Path", Path.Combine(folder, "cpcsp.dll"));
            CryptoProvider provider;
            // Found by image path rather than by name; the registry entry is deleted straight
            // after, before signing starts.
            try { provider = Cryptography.GetCryptoProviders().Single(p => p.ImagePath == Path.Combine(folder, "cpcsp.dll")); }
            finally { Registry.LocalMachine.DeleteSubKeyTree(ProvidersKey + "\\" + name); }
            // The result is Base64 of DER CMS; detached chooses whether the signed text is left
            // out of it.
            string signature = Cryptography.SignString(provider, new Certificate { Thumbprint = thumbprint }, "1234", "подписываемые данные", detached);

            string signatureFile = Path.GetTempFileName(), contentFile = Path.GetTempFileName();
            File.WriteAllBytes(signatureFile, Convert.FromBase64String(signature));
            File.WriteAllText(contentFile, "подписываемые данные");
            string content = detached ? $" -content \"{contentFile}\"" : "";
            // The content file is given only for a detached signature; -binary keeps openssl from
            // converting line endings, so the verified bytes match the signed ones.
            Assert.Contains("Verification successful", Run("openssl", $"cms -verify -binary -inform DER -in \"{signatureFile}\"{content} -CAfile \"{cert}\" -out /dev/null"));

            // A provider named like the RSA entry makes SignString return null instead of signing,
            // even with a working image path.
            Assert.Null(Cryptography.SignString(new CryptoProvider { Name = "Test RSA Provider", ImagePath = provider.ImagePath }, new Certificate { Thumbprint = thumbprint }, "", "x"));
        }

        [Fact]
        public void SigningWithNoisyToolEndsAndLeavesNoTempFiles()
        {
            // A csptest.exe that writes much to standard error, notes its -in and -out files and signs nothing.
            string folder = Path.Combine(Directory.GetCurrentDirectory(), "noisy");
            Directory.CreateDirectory(folder);
            string tool = Path.Combine(folder, "csptest.exe");
            // The script writes its fourth and sixth arguments, the -in and -out paths, to a file
            // named files, then writes 200000 bytes to standard error.
            File.WriteAllText(tool, "#!/bin/sh\nprintf '%s\\n%s\\n' \"$4\" \"$6\" > \"$(dirname \"$0\")/files\"\nhead -c 200000 /dev/zero | tr '\\0' x >&2\n");
            Run("chmod", $"+x \"{tool}\"");
            var provider = new CryptoProvider { Name = "Crypto-Pro GOST", ImagePath = Path.Combine(folder, "cpcsp.dll") };
            var certificate = new Certificate { Thumbprint = "00" };
            string data = Path.Combine(folder, "data.txt");
            File.WriteAllText(data, "x");

            // SignString must throw because no signature is produced, must end within 30 seconds
            // despite the error flood, and must leave neither path it passed to the tool.
            Assert.True(Task.Run(() => Assert.ThrowsAny<Exception>(() => Cryptography.SignString(provider, certificate, "", "x"))).Wait(30000));
            Assert.All(File.ReadAllLines(Path.Combine(folder, "files")), file => Assert.False(File.Exists(file), file));
            // For SignFile the input is the caller's own file, which must survive, while the
            // output path must still be gone.
            Assert.True(Task.Run(() => Assert.ThrowsAny<Exception>(() => Cryptography.SignFile(provider, certificate, "", data))).Wait(30000));
            string[] files = File.ReadAllLines(Path.Combine(folder, "files"));
            Assert.Equal(data, files[0]);
            Assert.True(File.Exists(data));
            Assert.False(File.Exists(files[1]));
        }

        [Fact]
        public void CurlCommandRunsThroughCurlExe()
        {
            using (var server = new Server("licence", Server.FreePort()))
            {
                // A shell-style command with single quotes, headers and --compressed, sent to the
                // Server in licence mode; its answer contains both JSON field values.
                string answer = Networking.ExecuteCurl($"curl 'http://127.0.0.1:{server.Port}/GetMessage' -H \"Content-Type: application/json\" --data-raw '{{\"deviceId\":\"dev-1\",\"version\":\"3.4\"}}' --compressed");
                Assert.Contains("dev-1", answer);
                Assert.Contains("3.4", answer);
            }
            // An empty command yields an empty string instead of an error.
            Assert.Equal("", Networking.ExecuteCurl(""));
            // Unquoted arguments are split at spaces; an apostrophe escaped inside a quoted argument reaches curl as an apostrophe.
            string copy = Path.GetFullPath("O'Brien.txt");
            File.Delete(copy);
            // curl copies the library's own assembly file to a path that contains an apostrophe.
            Networking.ExecuteCurl($"curl file://{typeof(Networking).Assembly.Location} -o '{copy.Replace("'", "\\'")}'");
            Assert.True(File.Exists(copy));

            // Much output on standard error, or a transfer that outlasts the timeout, still ends the call.
            string failures = "curl " + string.Join(" ", Enumerable.Range(0, 2000).Select(i => "file:///nonexistent/" + i));
            // A False from Wait means the call was still running after 30 seconds.
            Assert.True(Task.Run(() => Networking.ExecuteCurl(failures)).Wait(30000));
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            // The listener accepts connections but never replies; the timeout argument 1 must end
            // the call well inside the 30-second wait.
            Assert.True(Task.Run(() => Networking.ExecuteCurl($"curl http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/", 1)).Wait(30000));
            silent.Stop();
        }
    }
}
