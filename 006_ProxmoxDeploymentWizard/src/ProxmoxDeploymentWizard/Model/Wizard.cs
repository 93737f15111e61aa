/*
 * Holds one shared Wizard that turns command-line arguments into a run mode and the parameters for
 * that mode. ParseArguments is the entry point: with no arguments it selects the default UI;
 * otherwise the CommandLine parser matches a download or deploy verb, and the matching callback
 * sets WizardType and CommandParameters. Deploy options also load an XML configuration template,
 * whose scenario must be guest OS deployment. Callers read WizardType and CommandParameters after
 * ParseArguments returns.
 */
using System;
using System.Net;

using CommandLine;
using Parser = CommandLine.Parser;
using EvveVex.SmartDeployment.Engine.Common;
using EvveVex.SmartDeployment.Templates;
using ProxmoxGuestOS = EvveVex.SmartDeployment.Templates.ProxmoxGuestOS;
using EvveVex.Integrations.Common.Core;

namespace ProxmoxDeploymentWizard.Model
{
    public class Wizard
    {
        /// <summary>
        /// Created on the first GetInstance call; later calls return this same object.
        /// </summary>
        private static Wizard _wizard;

        public static Wizard GetInstance()
        {
            if (_wizard == null)
            {
                lock (LockThis)
                {
                    _wizard = new Wizard();
                }
            }

            return _wizard;
        }

        /// <summary>
        /// Stays None until a verb is parsed, so None after parsing means help or version output
        /// was requested.
        /// </summary>
        public WizardType WizardType { get; set; } = WizardType.None;

        /// <summary>
        /// Private so that instances come only through GetInstance.
        /// </summary>
        private Wizard()
        {
            
        }

        /// <summary>
        /// Stays null for the default UI; holds an UnattendedDownload or UnattendedDeploy once a
        /// verb is parsed.
        /// </summary>
        public UnattendedBase CommandParameters { get; set; } = null;

        /// <summary>
        /// Returns true only for an empty or null argument array. It throws ArgumentException on
        /// invalid input and ends the process with -1 after printing help or version.
        /// </summary>
        public bool ParseArguments(string[] args)
        {
            bool isOpenDeploymentPage = false;

            if (args == null || args.Length == 0)
            {
                WizardType = WizardType.DefaultUI;
                isOpenDeploymentPage = true;
            }
            else
            {
                Parser parser = new Parser(config =>
                {
                    // Option names and enum values match regardless of letter case.
                    config.CaseSensitive = false;
                    config.CaseInsensitiveEnumValues = true;
                });

                bool parserError = false;

                // Only the callback for the parsed verb runs, and it sets WizardType.
                var result = parser.ParseArguments<UnattendedDeployOptions, UnattendedDownloadOptions>(args)
                   .WithParsed<UnattendedDownloadOptions>(opts =>
                   {
                       WizardType = WizardType.UnattendedDownload;

                       CommandParameters = new UnattendedDownload()
                       {
                           WindowsType = opts.WinType,
                           WindowsVersion = opts.WindowsVersion,
                           RetryCount = opts.RetryCount
                       };
                   })
                  .WithParsed<UnattendedDeployOptions>(opts =>
                  {
                      SetParsedUnattendedDeploy(opts, ProxmoxGuestOS.ProxmoxGuestOsConfigurationScenario.DeployGuestOS);
                  })
                  .WithNotParsed(errs =>
                  {
                      // Help and version requests are not errors; they leave WizardType as None
                      // and are handled below.
                      if (!errs.IsHelp() && !errs.IsVersion())
                      {
                          parserError = true;
                      }
                  });

                if (parserError)
                {
                    // The message carries generated usage text, wrapped at 80 columns.
                    throw new ArgumentException($"Failed to parse commandline.{Environment.NewLine}{Environment.NewLine}{CommandLine.Text.HelpText.AutoBuild(result, maxDisplayWidth: 80)}");
                }

                if (WizardType == WizardType.None)
                {
                    var helpText = CommandLine.Text.HelpText.AutoBuild(result, maxDisplayWidth: 80);
                    Log.Write($"{Environment.NewLine}{Environment.NewLine}{helpText}");
                    Environment.Exit(-1);
                }
            }

            return isOpenDeploymentPage;
        }

        /// <summary>
        /// Reads the template at opts.TemplateFile and rejects it unless its scenario equals the
        /// given one.
        /// </summary>
        private void SetParsedUnattendedDeploy(UnattendedBaseOptions opts, ProxmoxGuestOS.ProxmoxGuestOsConfigurationScenario scenario)
        {
            WizardType = WizardType.UnattendedDeploy;

            var xmlConfigTemplate = ProxmoxGuestOS.XmlTemplate.XmlTemplateReader<ProxmoxGuestOS.XmlTemplate.ProxmoxXmlConfigurationTemplate>.DeserializeXmlTemplate(opts.TemplateFile);

            if (xmlConfigTemplate.Scenario != scenario)
            {
                throw new ArgumentException("Wrong Scenario in configuration XML file.");
            }

            var credential = opts.Credential as string[];

            // A missing or empty credential gives null; otherwise element 0 is the user name and
            // element 1 the password.
            NetworkCredential cred = credential == null || credential.Length == 0 ? null : new NetworkCredential(credential[0], credential[1]);

            // Merges command-line values with the cluster address and hypervisors taken from the
            // template.
            var param = new UnattendedDeploy()
            {                
                Credential = cred,
                DcsAdminPassword = opts.DcsAdminPassword.ToSecureString(),
                AdministratorPassword = opts.AdministratorPassword.ToSecureString(),
                NsLookupSuppress = opts.NsLookupSuppress,
                ClusterAddress = xmlConfigTemplate.ClusterAddress,
                InitialConnectionHost = opts.Address,
                Scenario = xmlConfigTemplate.Scenario,
                Hypervisors = xmlConfigTemplate.Hypervisors,

                WinType = opts.WinType,
                WindowsVersion = opts.WindowsVersion,
                XmlConfigurationPath = opts.TemplateFile,
                LoadExpertPoolConfigEnabled = opts.ExpertPool
            };

            CommandParameters = param;
        }

        /// <summary>
        /// Guards instance creation in GetInstance.
        /// </summary>
        private static readonly object LockThis = new object();
    }
}
