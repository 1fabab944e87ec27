/*
 * Implements the Burn engine interface in memory for the installer UI tests. Variables live in two
 * public dictionaries that the constructor seeds. GetVariable* and FormatString read those
 * variables using the native return-code and buffer-length protocol, and SetVariable* write them
 * back. Plan calls are recorded in Planned and Apply calls counted in Applied, for tests to assert
 * on. ToEngine wraps the object in the library's Engine class so a bootstrapper application can
 * use it. The remaining interface members throw NotSupportedException, so any call into them fails
 * the test.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUI.Tests
{
    /// <summary>
    /// Burn's engine side as BootstrapperCore's Engine sees it: variables, FormatString, and a
    /// record of Plan/Apply/Quit. Engine's constructor is internal, so it is built by reflection.
    /// </summary>
    public class FakeEngine : IBootstrapperEngine
    {
        public readonly Dictionary<string, long> Numbers = new Dictionary<string, long>();
        public readonly Dictionary<string, string> Strings = new Dictionary<string, string>();
        public readonly List<LaunchAction> Planned = new List<LaunchAction>();
        public int Applied;

        /// <summary>
        /// Seeds the string variables and sets each listed numeric variable to 1.
        /// </summary>
        public FakeEngine()
        {
            Strings["BundleManufacturer"] = "ExampleVendor";
            Strings["BundleName"] = "SteelGo II";
            Strings["BundleVersion"] = "1.0.0";
            Strings["BundlePlatform"] = "x64";
            Strings["InstallFolder"] = "/opt/installer-test";
            foreach (var name in new[] { "InstallASCOM", "InstallDOCS", "InstallSHORTCUTS", "AgreeToLicense", "RemoveLogs", "RemoveAppData" })
            {
                Numbers[name] = 1;
            }
        }

        public Engine ToEngine()
        {
            // Finds Engine's non-public instance constructor that takes an IBootstrapperEngine,
            // and passes this object to it.
            var ctor = typeof(Engine).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(IBootstrapperEngine) }, null);
            return (Engine)ctor.Invoke(new object[] { this });
        }

        public int GetVariableNumeric(string name, out long value)
        {
            // Returns 0 when the name is found. A missing name returns a non-zero failure code,
            // and TryGetValue leaves value at 0.
            return Numbers.TryGetValue(name, out value) ? 0 : unchecked((int)0x80070490);
        }

        public int GetVariableString(string name, IntPtr buffer, ref int length)
        {
            string value;
            if (!Strings.TryGetValue(name, out value))
            {
                return unchecked((int)0x80070490);
            }
            // Two-call protocol. A null buffer, or a length with no room for the terminator, gets
            // back the needed length including the terminator, along with a separate failure code.
            // For "x64", a length of 3 returns length 4, and a second call with 4 succeeds.
            if (buffer == IntPtr.Zero || length <= value.Length)
            {
                length = value.Length + 1;
                return unchecked((int)0x800700ea);
            }
            // Copies the value and its terminating null as UTF-16 chars, then reports the length
            // without the terminator.
            Marshal.Copy((value + "\0").ToCharArray(), 0, buffer, value.Length + 1);
            length = value.Length;
            return 0;
        }

        public int FormatString(string input, StringBuilder output, ref int length)
        {
            // Replaces each [Name] made of word characters with that string variable, or with
            // nothing when the name is unknown. For example, "[InstallFolder]/logs" becomes
            // "/opt/installer-test/logs", which is 24 chars, so the length must be at least 25.
            var value = Regex.Replace(input, @"\[(\w+)\]", m => Strings.TryGetValue(m.Groups[1].Value, out var s) ? s : "");
            if (length <= value.Length)
            {
                length = value.Length + 1;
                return unchecked((int)0x800700ea);
            }
            output.Clear().Append(value);
            length = value.Length;
            return 0;
        }

        public void SetVariableNumeric(string name, long value) { Numbers[name] = value; }
        /// <summary>
        /// Reads the pointer as a null-terminated UTF-16 string.
        /// </summary>
        public void SetVariableString(string name, IntPtr value) { Strings[name] = Marshal.PtrToStringUni(value); }
        public void Plan(LaunchAction action) { Planned.Add(action); }
        public void Apply(IntPtr hwndParent) { Applied++; }
        public void Log(LogLevel level, string message) { }
        public void Detect(IntPtr hwndParent) { }
        public void Quit(int exitCode) { }

        public void GetPackageCount(out int count) { throw new NotSupportedException(); }
        public int GetVariableVersion(string name, out long value) { throw new NotSupportedException(); }
        public int EscapeString(string input, StringBuilder output, ref int length) { throw new NotSupportedException(); }
        public void EvaluateCondition(string condition, out bool result) { throw new NotSupportedException(); }
        public void SendEmbeddedError(int code, string message, int hint, out int result) { throw new NotSupportedException(); }
        public void SendEmbeddedProgress(int progress, int overall, out int result) { throw new NotSupportedException(); }
        public void SetUpdate(string local, string download, long size, UpdateHashType hashType, byte[] hash, int hashSize) { throw new NotSupportedException(); }
        public void SetLocalSource(string id, string payload, string path) { throw new NotSupportedException(); }
        public void SetDownloadSource(string id, string payload, string url, string user, string password) { throw new NotSupportedException(); }
        public void SetVariableVersion(string name, long value) { throw new NotSupportedException(); }
        public void CloseSplashScreen() { throw new NotSupportedException(); }
        public int Elevate(IntPtr hwndParent) { throw new NotSupportedException(); }
        public void LaunchApprovedExe(IntPtr hwndParent, string id, string arguments, int timeout) { throw new NotSupportedException(); }
    }
}
