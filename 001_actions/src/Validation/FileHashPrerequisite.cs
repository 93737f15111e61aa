/*
 * Checks a remote file's MD5 hash by running a PowerShell script on the target through
 * ProcessInstallAction. Path and Md5Hash are escaped and substituted into a script template. The
 * script is then encoded and passed with -EncodedCommand, and an exit code of zero means the hash
 * matched. ValidateParameters rejects a blank Path or Md5Hash.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Validation
{
    public class FileHashResult : RemotePrerequisiteResult
    {
    }

    public class FileHashPrerequisite : RemotePrerequisite<FileHashResult>
    {

        /// <summary>
        /// Stop turns non-terminating errors, such as a missing file, into exceptions that the
        /// catch converts to exit 1. A mismatch also exits 1, so only a matching hash ends with
        /// code 0. The -ne operator compares strings case-insensitively, so the expected hash may
        /// be given in upper or lower case.
        /// </summary>
        const string CommandFormat = @"$ErrorActionPreference = ""Stop""

try
{
    if ((Get-FileHash ""$PATH$"" -Algorithm MD5).Hash -ne ""$HASH$"")
    {
        exit 1
    }
}
catch
{
    exit 1
}";

        public string Path { get; set; }
        public string Md5Hash { get; set; }

        public override bool ValidateParameters()
        {
            bool flag = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(this.Path))
                    throw new ActionParameterException("Parameter: Path");
                if (string.IsNullOrWhiteSpace(this.Md5Hash))
                    throw new ActionParameterException("Parameter: Md5Hash");
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return flag;
        }

        public override FileHashResult Execute()
        {
            FileHashResult result = base.Execute() ?? new FileHashResult();

            // -EncodedCommand expects Base64 of UTF-16LE text, which is what Encoding.Unicode
            // produces. Encoding the script this way also avoids quoting it on the command line.
            string commandBase64 = Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(CommandFormat.Replace("$PATH$", EscapeForPowerShell(Path)).Replace("$HASH$", EscapeForPowerShell(Md5Hash))));

            try
            {
                var res = new ProcessInstallAction
                {
                    ComputerName = ComputerName,
                    Credential = Credential,
                    CommandLine = $"powershell.exe -EncodedCommand {commandBase64}",
                    ThrowIfReturnNotNull = false
                }.Execute();

                if (res.ReturnCode == 0)
                    result.State = ResultState.Success;
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }

        private static string EscapeForPowerShell(string value)
        {
            if (value == null)
                return null;

            var builder = new StringBuilder();
            foreach (char c in value)
            {
                // Backtick is PowerShell's escape character. Prefixing it to backtick, double
                // quote, dollar and the typographic double quotes, which PowerShell also treats as
                // string delimiters, keeps the value literal inside the double-quoted string; for
                // example, a$b becomes a`$b.
                if (c == '`' || c == '"' || c == '$' || c == '\u201C' || c == '\u201D' || c == '\u201E')
                    builder.Append('`');
                builder.Append(c);
            }

            return builder.ToString();
        }
    }
}
