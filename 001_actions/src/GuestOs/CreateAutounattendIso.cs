using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security;
using System.Text;
using System.Xml.Linq;

using EvveVex.Integrations.Common.Core;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    /// <summary>
    /// Create an <see cref="CreateAutounattendIso"/>.
    /// </summary>
    public class CreateAutounattendIso : Common.Entity.Action<CreateAutounattendIsoResult>
    {
        #region DllImports

        /// <summary>
        /// STGM flag that creates the file, replacing an existing one.
        /// </summary>
        const uint StgmCreate = 0x00001000;

        /// <summary>
        /// STGM flag for write access.
        /// </summary>
        const uint StgmWrite = 0x00000001;

        /// <summary>
        /// Writes the generated XML as a file stream.
        /// </summary>
        /// <param name="pszFile">Path to file.</param>
        /// <param name="grfMode">Write access for file.</param>
        /// <param name="dwAttributes">File attributes.</param>
        /// <param name="fCreate">Will create a file.</param>
        /// <param name="pstmTemplate">Empty <see cref="IStream"/>.</param>
        /// <param name="ppstm">Generated <see cref="IStream"/>.</param>
        // The IMAPI2FS stand-in works on managed streams, so the shell streams are managed ones too.
        static void SHCreateStreamOnFileEx(string pszFile,
            uint grfMode,
            uint dwAttributes,
            bool fCreate, IStream pstmTemplate,
            out IStream ppstm)
        {
            ppstm = new IMAPI2FS.ManagedStream( new FileStream( pszFile, ( grfMode & StgmCreate ) != 0 ? FileMode.Create : FileMode.Open, FileAccess.Write ) );
        }

        /// <summary>
        /// Creates a memory stream.
        /// </summary>
        /// <param name="pInit">Data to write and cast to a byte array.</param>
        /// <param name="cbInit">Size of the data.</param>
        static IStream SHCreateMemStream(byte[] pInit, uint cbInit)
        {
            return new IMAPI2FS.ManagedStream( new MemoryStream( pInit, 0, (int)cbInit ) );
        }
        #endregion

        #region Properties

        public string Path { get; set; }
        public string ImageName { get; set; }
        public string LicenseKey { get; set; }
        public string ComputerName { get; set; }
        public SecureString AdministratorPassword { get; set; }

        public string InterfaceId { get; set; }
        public bool UseDhcp { get; set; }
        public IPAddress IpAddress { get; set; }
        public byte Cidr { get; set; }
        public IPAddress DefaultGateway { get; set; }
        public IPAddress[] DnsServers { get; set; }
        public string[] IscsiInterfaces { get; set; }
        public string LanguagePackTag { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Validate this action's parameters.
        /// </summary>
        /// <returns>True if <see cref="Action.ValidateParameters"/> passes.</returns>
        public override bool ValidateParameters()
        {
            bool valid = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace( Path ))
                    throw new ActionParameterException( "Parameter: Path" );
                if (string.IsNullOrWhiteSpace( ImageName ))
                    throw new ActionParameterException( "Parameter: ImageName" );
                if (string.IsNullOrWhiteSpace( ComputerName ))
                    throw new ActionParameterException( "Parameter: ComputerName" );
                if (AdministratorPassword == null)
                    throw new ActionParameterException( "Parameter: AdministratorPassword" );
                if (string.IsNullOrWhiteSpace( InterfaceId ))
                    throw new ActionParameterException( "Parameter: InterfaceId" );
                if (!UseDhcp)
                {
                    if (IpAddress == null)
                        throw new ActionParameterException( "Parameter: IpAddress" );
                    if (Cidr > 32)
                        throw new ActionParameterException( "Parameter: Cidr" );
                    if (DefaultGateway == null)
                        throw new ActionParameterException( "Parameter: DefaultGateway" );
                    if(DnsServers == null || DnsServers.Length == 0)
                        throw new ActionParameterException( "Parameter: DnsServers" );
                }
                if (LanguagePackTag == null)
                    throw new ActionParameterException( "Parameter: LanguagePackTag" );
            }
            catch (Exception exception)
            {
                DeploymentLog.Write( exception );
                throw;
            }

            return valid;
        }

        /// <summary>
        /// Invoke the steps of this action.
        /// </summary>
        /// <returns><see cref="CreateAutounattendIsoResult"/></returns>
        public override CreateAutounattendIsoResult Execute()
        {
            CreateAutounattendIsoResult result = base.Execute() ?? new CreateAutounattendIsoResult();

            try
            {
                //Generate the XML document.
                XDocument xDocument = GenerateXml();

                //Conver the XML to a byte stream.
                byte[] xmlData = Encoding.UTF8.GetBytes( xDocument.ToString() );

                //Assume the path is a file path.
                string destination = System.IO.Path.GetDirectoryName( Path );
                if (destination != null && !Directory.Exists( destination ))
                    Directory.CreateDirectory( destination );

                //Create the ISO file.
                CreateIsoFile( xmlData );
            }
            catch (Exception exception)
            {
                DeploymentLog.Write( exception );
                throw;
            }

            result.State = ResultState.Succeeded;
            return result;
        }

        private XDocument GenerateXml()
        {
            XDocument document;

            //Get the XML from our resources file.
            document = XDocument.Parse( Resources.UEFIautounattend );

            //Set the namespace based on the document.
            XNamespace ns = null;
            if (document.Root != null)
                ns = document.Root.Name.Namespace;

            //Set the license key.
            document.Descendants( ns + "ProductKey" ).Single().SetElementValue( ns + "Key", LicenseKey );
            //Set the image to manage.
            document.Descendants( ns + "MetaData" ).Single().SetElementValue( ns + "Value", ImageName );
            //Set the administrator account password.
            document.Descendants( ns + "AdministratorPassword" ).Single().SetElementValue( ns + "Value", EncodePassword( AdministratorPassword ) );
            //Set the computer name.
            document.Descendants( ns + "ComputerName" ).Single().SetValue( ComputerName );

            //Set the language packs.
            foreach (XElement element in document.Descendants( ns + "UILanguage" ))
            {
                element.SetValue( LanguagePackTag );
            }
            foreach (XElement element in document.Descendants( ns + "SystemLocale" ))
            {
                element.SetValue( LanguagePackTag );
            }
            foreach (XElement element in document.Descendants( ns + "UserLocale" ))
            {
                element.SetValue( LanguagePackTag );
            }
            IEnumerable<XElement> inputLocales = document.Descendants( ns + "InputLocale" );
            const string en_US = "en-US";
            System.Collections.Generic.List<string> inputLocaleLst = new System.Collections.Generic.List<string> { LanguagePackTag };
            if (!inputLocaleLst.Contains( en_US ))
                inputLocaleLst.Add( en_US );
            string newLocale = string.Join( ";", inputLocaleLst );
            foreach (XElement element in inputLocales)
            {
                element.SetValue( newLocale );
            }

            #region Configure Network

            //Set the network adapter identifier.
            foreach (XElement element in document.Descendants( ns + "Interface" ))
            {
                element.SetElementValue( ns + "Identifier", InterfaceId );
            }

            //Set whether DHCP is enabled.
            document.Descendants( ns + "Ipv4Settings" ).Single().SetElementValue( ns + "DhcpEnabled", UseDhcp );

            //If UseDhcp is false then apply the other elements.
            XElement dns = document.Descendants( ns + "DNSServerSearchOrder" ).Single();
            if (!UseDhcp)
            {
                //Set the interface's IP address.
                document.Descendants( ns + "UnicastIpAddresses" ).Single().SetElementValue( ns + "IpAddress", string.Format( "{0}/{1}", IpAddress, Cidr ) );

                //Set the interface's default gateway.
                document.Descendants( ns + "Route" ).Single().SetElementValue( ns + "NextHopAddress", string.Format( "{0}", DefaultGateway ) );

                //Set the primary DNS host.
                dns.SetElementValue( ns + "IpAddress", string.Format( "{0}", DnsServers[ 0 ] ) );
            }

            //Network interfaces configuration for iSCSI.
            if (IscsiInterfaces != null && IscsiInterfaces.Length != 0)
            {
                XElement interfaces = dns.Ancestors( ns + "Interfaces" ).Single();
                XNamespace wmi = "http://schemas.microsoft.com/WMIConfig/2002/State";
                foreach (string nicId in IscsiInterfaces)
                {
                    interfaces.Add( new XElement( ns + "Interface",
                        new XAttribute( wmi + "action", "add" ),
                        new XElement( ns + "Identifier", nicId ),
                        new XElement( ns + "DisableDynamicUpdate", true ),
                        new XElement( ns + "EnableAdapterDomainNameRegistration", false )
                    ) );
                }
            }
            #endregion

            return document;
        }

        private void CreateIsoFile(byte[] xmlData)
        {
            IStream fileStream = null, objectStream = null, finalStream = null;

            IntPtr dataPtr = IntPtr.Zero, sizePtr = IntPtr.Zero;

            //Create the instance.
            IMAPI2FS.IFileSystemImage fileSystemImage = new IMAPI2FS.MsftFileSystemImage();

            try
            {
                //Assign the variables to the image.
                fileSystemImage.ChooseImageDefaultsForMediaType( IMAPI2FS.IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DISK );
                fileSystemImage.FileSystemsToCreate = IMAPI2FS.FsiFileSystems.FsiFileSystemISO9660 | IMAPI2FS.FsiFileSystems.FsiFileSystemJoliet;
                fileSystemImage.VolumeName = "Autounattend";

                //Build the ISO file.
                fileStream = SHCreateMemStream( xmlData, ( uint )xmlData.Length );
                fileSystemImage.Root.AddFile( "Autounattend.xml", ( IMAPI2FS.FsiStream )fileStream );
                objectStream = ( IStream )fileSystemImage.CreateResultImage().ImageStream;
                objectStream.Stat( out System.Runtime.InteropServices.ComTypes.STATSTG stat, 1 );

                //Write the ISO file.
                SHCreateStreamOnFileEx( Path,
                    StgmCreate | StgmWrite,
                    128,
                    false,
                    null,
                    out finalStream );

                //Assign the length of the file.
                dataPtr = Marshal.AllocHGlobal( Marshal.SizeOf( typeof( long ) ) );
                sizePtr = Marshal.AllocHGlobal( Marshal.SizeOf( typeof( long ) ) );
                objectStream.CopyTo( finalStream, stat.cbSize, dataPtr, sizePtr );
                finalStream.Commit( 0 );
            }
            finally
            {
                if (fileStream != null)
                    ( (IDisposable)fileStream ).Dispose();
                if (objectStream != null)
                    ( (IDisposable)objectStream ).Dispose();
                if (finalStream != null)
                    ( (IDisposable)finalStream ).Dispose();

                //Free memoory pointers.
                Marshal.FreeHGlobal( dataPtr );
                Marshal.FreeHGlobal( sizePtr );
            }
        }

        private string EncodePassword(SecureString password)
        {
            return Convert.ToBase64String(
                Encoding.Unicode.GetBytes( password.ToUnsecureString() + "AdministratorPassword" )
            );
        }
        #endregion
    }

}
