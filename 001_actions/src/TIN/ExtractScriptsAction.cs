/*
 * Unpacks the script resources bundled in the assembly into a "PowerShell" folder beside the
 * executing assembly. Execute builds and creates that folder, then ExtractFromResource writes the
 * TinPsScripts entries as .ps1 files and the TinShScripts entries as .sh files.
 */
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using EvveVex.SmartDeployment.Actions.PowerShell;
using EvveVex.SmartDeployment.Common.Entity;
using ActionResult = EvveVex.SmartDeployment.Common.Entity.ActionResult;

namespace EvveVex.SmartDeployment.Actions.TIN
{
    public class ExtractScriptsAction : Action<ActionResult>
    {

        public override ActionResult Execute()
        {
            base.Execute();

            // If the assembly location has no directory, the empty fallback makes this the
            // relative path "PowerShell".
            string currentPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "", "PowerShell");

            if (!Directory.Exists(currentPath))
            {
                Directory.CreateDirectory(currentPath);
            }

            ExtractFromResource(currentPath, TinPsScripts.ResourceManager, ".ps1");

            ExtractFromResource(currentPath, TinShScripts.ResourceManager, ".sh");

            return new ActionResult(ResultState.Complete);
        }

        private void ExtractFromResource(string destinationPath, ResourceManager resourceManager, string extension)
        {
            // Each entry's key becomes the file name and its value must be a byte array, so key
            // "setup" becomes "setup.ps1". An existing file with that name is overwritten.
            foreach (DictionaryEntry entry in resourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true))
            {
                string fileName = entry.Key.ToString();
                byte[] content = (byte[])entry.Value;
                File.WriteAllBytes(Path.Combine(destinationPath, fileName) + extension, content);
            }
        }
    }
}
