using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security;
using System.Text;
using System.Xml.Linq;
using EvveVex.Integrations.Common.Core;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs
{
    /// <summary>
    /// Provides a proxy for the CreateAutounattendIsoResult class.
    /// </summary>
    public class CreateAutounattendIsoResult : ActionResult
    {
        // No additional properties.
    }

    /// <summary>
    /// Provides a proxy for the CreateAutounattendIso class.
    /// </summary>
    public class CreateAutounattendIso : EvveVex.SmartDeployment.Common.Entity.Action<CreateAutounattendIsoResult>
    {
        #region Properties

        /// <summary>
        /// Gets or sets the value of the CreateIso.Path property.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the value of the CreateIso.ImageName property.
        /// </summary>
        public string ImageName { get; set; }

        /// <summary>
        /// Gets or sets the value of the CreateIso.LicenseKey property.
        /// </summary>
        public string LicenseKey { get; set; }

        /// <summary>
        /// Gets or sets the value of the CreateIso.VirtualMachineName property.
        /// </summary>
        public string VirtualMachineName { get; set; }

        /// <summary>
        /// Gets or sets the value of the CreateIso.AdministratorPassword property.
        /// </summary>
        public SecureString AdministratorPassword { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the CreateIso.InterfaceId property.
        /// </summary>
        public string InterfaceId { get; set; }

        /// <summary>
        /// Gets or sets the value of the CreateIso.IscsiInterfaces property.
        /// </summary>
        public string[] IscsiInterfaces { get; set; }

        /// <summary>
        /// Gets or sets the value of the CreateIso.IpAddress property.
        /// </summary>
        public IPAddress IpAddress { get; set; }

        /// <summary>
        /// Gets or sets the value of the CreateIso.Cidr property.
        /// </summary>
        public byte Cidr { get; set; }
        /// <summary>
        /// Gets or sets the value of the CreateIso.DefaultGateway property.
        /// </summary>
        public IPAddress DefaultGateway { get; set; }

        /// <summary>
        /// Gets or sets the value of the CreateIso.DnsServers property.
        /// </summary>
        public IPAddress[] DnsServers { get; set; }

        /// <summary>
        /// Gets or sets the value of the CreateIso.LegacyFormat property.
        /// </summary>
        public bool LegacyFormat { get; set; }

        /// <summary>
        /// Gets or sets the value of the CreateIso.LanguagePackTag property.
        /// </summary>
        public string LanguagePackTag { get; set; }

        #endregion

        /// <summary>
        /// See <see cref="Entity.Action.ValidateParameters"/>
        /// </summary>
        /// <returns>True if the action can be executed, False otherwise.</returns>
        public override bool ValidateParameters()
        {
            bool result = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(Path))
                {
                    throw new ActionParameterException("Parameter: Path");
                }

                if (string.IsNullOrWhiteSpace(ImageName))
                {
                    throw new ActionParameterException("Parameter: ImageName");
                }

                if (string.IsNullOrWhiteSpace(VirtualMachineName))
                {
                    throw new ActionParameterException("Parameter: ComputerName");
                }

                if (AdministratorPassword == null)
                {
                    throw new ActionParameterException("Parameter: AdministratorPassword");
                }
                
                if (string.IsNullOrWhiteSpace(InterfaceId))
                {
                    throw new ActionParameterException("Parameter: InterfaceId");
                }

                if (IpAddress == null)
                {
                    throw new ActionParameterException("Parameter: IpAddress");
                }

                if (Cidr > 32)
                {
                    throw new ActionParameterException("Parameter: Cidr");
                }

                if (DefaultGateway == null)
                {
                    throw new ActionParameterException("Parameter: DefaultGateway");
                }

                if (DnsServers == null || DnsServers.Length == 0)
                {
                    throw new ActionParameterException("Parameter: DnsServers");
                }

                if (LanguagePackTag == null)
                {
                    throw new ActionParameterException("Parameter: LanguagePackTag");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// See <see cref="Entity.Action.Execute"/>
        /// </summary>
        /// <returns>The execute result.</returns>
        public override CreateAutounattendIsoResult Execute()
        {
            var result = base.Execute() ?? new CreateAutounattendIsoResult();

            try
            {
                var xml = GenerateXml();
                var data = Encoding.UTF8.GetBytes(xml.ToString());

                var folder = System.IO.Path.GetDirectoryName(Path);
                if (!Directory.Exists(folder) && folder != null)
                {
                    Directory.CreateDirectory(folder);
                }

                CreateIsoFile(data);
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            result.State = ResultState.Succeeded;
            return result;
        }

        /// <summary>
        /// Generates the xml from the XML template.
        /// </summary>
        /// <returns>The document.</returns>
        private XDocument GenerateXml()
        {
            // Load the template XML.
            var document = XDocument.Parse(Properties.Resources.UEFIautounattend);
            // Grab the XML namespace.
            var nameSpace = document.Root?.Name.Namespace;
                            
            // Find the user key element and replace the value.
            document.Descendants(nameSpace + "ProductKey").Single().SetElementValue(nameSpace + "Key", LicenseKey);

            //// Find the image name element and replace the value.
            document.Descendants(nameSpace + "MetaData").Single().SetElementValue(nameSpace + "Value", ImageName);

            //// Find the administrator password element and replace the value.
            document.Descendants(nameSpace + "AdministratorPassword").Single().SetElementValue(nameSpace + "Value", this.EncodePassword(AdministratorPassword));

            //// Find the computer name element and replace the value.
            document.Descendants(nameSpace + "ComputerName").Single().SetValue(VirtualMachineName);

            //// Find the OOBESystem locales elements and replace them with the value.
            foreach (var l in document.Descendants(nameSpace + "UILanguage"))
            {
                l.SetValue(LanguagePackTag);
            }

            foreach (var l in document.Descendants(nameSpace + "SystemLocale"))
            {
                l.SetValue(LanguagePackTag);
            }

            foreach (var l in document.Descendants(nameSpace + "UserLocale"))
            {
                l.SetValue(LanguagePackTag);
            }

            var locales = document.Descendants(nameSpace + "InputLocale");

            // Always keep en-US input locale in case the language pack version does not match the OS version.
            const string fallbackTag = "en-US";
            var orderedInputLocale = new System.Collections.Generic.List<string>{ LanguagePackTag };
            if (!orderedInputLocale.Contains(fallbackTag))
            {
                orderedInputLocale.Add(fallbackTag);
            }

            var inputLocale = string.Join(";", orderedInputLocale);
            foreach (var l in locales)
            {
                l.SetValue(inputLocale);
            }

            //// Find the Interface identifier component nodes and replace with the MAC address provided.
            foreach (var component in document.Descendants(nameSpace + "Interface"))
            {
                component.SetElementValue(nameSpace + "Identifier", InterfaceId);
            }

            //// Find the Static IP nodes and replace with the IP address and Cidr.
            document.Descendants(nameSpace + "Ipv4Settings").Single().SetElementValue(nameSpace + "DhcpEnabled", "false");
            var dnsInterface = document.Descendants(nameSpace + "DNSServerSearchOrder").Single();
            document.Descendants(nameSpace + "UnicastIpAddresses").Single().SetElementValue(nameSpace + "IpAddress", string.Format("{0}/{1}", IpAddress, Cidr));

            //// Find the Next hop address node and replace with default gateway.
            document.Descendants(nameSpace + "Route").Single().SetElementValue(nameSpace + "NextHopAddress", string.Format("{0}", DefaultGateway));


            //// Find the NameServer nodes and replace with the DNS server IPs.            
            dnsInterface.SetElementValue(nameSpace + "IpAddress", string.Format("{0}", DnsServers[0]));
            
            if (this.IscsiInterfaces !=null && this.IscsiInterfaces.Length > 0)
            {
                var interfaces = dnsInterface.Ancestors(nameSpace + "Interfaces").Single();
                var actionNameSpace = (XNamespace)"http://schemas.microsoft.com/WMIConfig/2002/State";
                foreach (var iscsiInterfaceId in IscsiInterfaces)
                {
                    interfaces.Add(new XElement(nameSpace + "Interface",
                        new XAttribute(actionNameSpace + "action", "add"),
                        new XElement(nameSpace + "Identifier", iscsiInterfaceId),
                        new XElement(nameSpace + "DisableDynamicUpdate", true),
                        new XElement(nameSpace + "EnableAdapterDomainNameRegistration", false)));
                }
            }

            return document;
        }

        /// <summary>
        /// Creates the ISO file.
        /// </summary>
        /// <param name="xmlData">Xml to burn to the disk</param>
        private void CreateIsoFile(byte[] xmlData)
        {
            IStream inputStream = null;
            IStream outputStream = null;
            IStream fileStream = null;

            IntPtr pSectors = IntPtr.Zero;
            IntPtr pWritten = IntPtr.Zero;

            // Create an image object
            IMAPI2FS.MsftFileSystemImage image = new IMAPI2FS.MsftFileSystemImage();
            
            try
            {
                // Specify a file system and create a new image.
                image.ChooseImageDefaultsForMediaType(IMAPI2FS.IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DISK);
                
                // Sets the image file system types (ISO 9660 and Joliet).
                image.FileSystemsToCreate = IMAPI2FS.FsiFileSystems.FsiFileSystemISO9660 | IMAPI2FS.FsiFileSystems.FsiFileSystemJoliet;
                
                // Set the volume name to Autounnattend.
                image.VolumeName = "Autounattend";

                // Copy the file to the image.
                inputStream = SHCreateMemStream(xmlData, (uint)xmlData.Length);
                image.Root.AddFile("Autounattend.xml", (IMAPI2FS.FsiStream)inputStream);
                
                // Create the .iso file in memory.
                outputStream = (IStream)image.CreateResultImage().ImageStream;

                // Create the .iso file on disk.
                outputStream.Stat(out System.Runtime.InteropServices.ComTypes.STATSTG sourceStat, StatFlagNoName);

                SHCreateStreamOnFileEx(Path, StgmCreate | StgmWrite, 0x80, false, null, out fileStream);

                // Write the .iso contents to the disk.
                pSectors = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
                pWritten = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));

                outputStream.CopyTo(fileStream, sourceStat.cbSize, pSectors, pWritten);
                fileStream.Commit(0);
            }
            finally
            {
                if (inputStream != null)
                {
                    ((IDisposable)inputStream).Dispose();
                }

                if (outputStream != null)
                {
                    ((IDisposable)outputStream).Dispose();
                }

                if (fileStream != null)
                {
                    ((IDisposable)fileStream).Dispose();
                }

                Marshal.FreeHGlobal(pSectors);
                Marshal.FreeHGlobal(pWritten);
            }
        }

        /// <summary>
        /// Encodes an administrator password in to base64.
        /// </summary>
        /// <param name="password">The password.</param>
        /// <returns>The base64 encoded string.</returns>
        private string EncodePassword(SecureString password)
        {
            // Microsoft replied this is to prevent a user from using the same password in plain text as the administrator password in the XML document.
            var authenticationString = String.Concat(password.ToUnsecureString(), "AdministratorPassword");
            // Encode to unicode and then convert to base 64.
            return Convert.ToBase64String(Encoding.Unicode.GetBytes(authenticationString));
        }

        #region Helpers

        private const uint StgmWrite = 0x00000001;

        private const uint StgmCreate = 0x00001000;

        private const int StatFlagNoName = 1;

        // The IMAPI2FS stand-in works on managed streams, so the shell streams are managed ones too.
        private static void SHCreateStreamOnFileEx(string pszFile, uint grfMode, uint dwAttributes, bool fCreate, IStream pstmTemplate, out IStream ppstm)
        {
            ppstm = new IMAPI2FS.ManagedStream(new FileStream(pszFile, (grfMode & StgmCreate) != 0 ? FileMode.Create : FileMode.Open, FileAccess.Write));
        }

        private static IStream SHCreateMemStream(byte[] pInit, uint cbInit)
        {
            return new IMAPI2FS.ManagedStream(new MemoryStream(pInit, 0, (int)cbInit));
        }

        #endregion
    }
}
