/*
 * Applies a static IPv4 configuration to one network adapter on a remote machine, or re-enables
 * DHCP when the expected configuration asks for it. ValidateParameters checks that the port, its
 * identifier and a single address and subnet are present. Execute reads the adapter's current
 * state through ConvertToPort and compares it with the expected configuration. If anything
 * differs, it fills one of two PowerShell templates and launches the script remotely. It then
 * retries reading the adapter until the connection answers again.
 */
using System;
using System.Linq;
using System.Management;
using System.Threading;
using EvveVex.Integrations.Common.Management;
using EvveVex.Integrations.Common.Management.root.CIMV2;
using EvveVex.Integrations.Common.Net;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;

namespace EvveVex.SmartDeployment.Actions.Installation
{
	public class NicInstallAction : RemoteAction<NicInstallResult>
	{
		/// <summary>
		/// This is the total time in milliseconds (five minutes) to keep retrying the configuration
		/// read after the script starts. The next constant is the 10-second wait between attempts.
		/// </summary>
		private const int ScopeReconnectTimeout = 300000;
		private const int ScopeReconnectWaitTimeout = 10000;
		/// <summary>
		/// {0} receives the remote Windows directory, so C:\Windows gives
		/// C:\Windows\Temp\NicInstallAction.txt on the target machine.
		/// </summary>
		private const string LogPathFormat = @"{0}\Temp\NicInstallAction.txt";

		/// <summary>
		/// This script acts only when DHCP is currently off. It removes the IPv4 routes before
		/// enabling DHCP and then resets DNS to automatic.
		/// </summary>
		private const string DhcpCommandFormat = @"
    If ($interface.Dhcp -eq ""Disabled"") {
        If (($interface | Get-NetIPConfiguration).Ipv4DefaultGateway) {
            $interface | Remove-NetRoute -Confirm:$false
        }    
        $interface | Set-NetIPInterface -DHCP Enabled
        $interface | Set-DnsClientServerAddress -ResetServerAddresses
    }
";

		/// <summary>
		/// This script clears any existing IPv4 address and default route first, because
		/// New-NetIPAddress would otherwise add the new address next to the old one. Execute fills
		/// all four $...$ placeholders.
		/// </summary>
		private const string StaticCommandFormat = @"
    If (($interface | Get-NetIPConfiguration).IPv4Address.IPAddress) {
        $interface | Remove-NetIPAddress -Confirm:$false
    }
    If (($interface | Get-NetIPConfiguration).Ipv4DefaultGateway) {
        $interface | Remove-NetRoute -Confirm:$false
    } 
    $interface | New-NetIPAddress -IPAddress ""$IP_ADDRESS$"" -PrefixLength $PREFIX_LEN$ $GATEWAY$ | Out-Null
    $interface | Set-DnsClientServerAddress $DNS_ADDRS$
";

		/// <summary>
		/// The wrapper stops on the first error and appends a timestamped message to $LOG_PATH$ on
		/// the remote machine. Script failures are therefore not reported back to Execute.
		/// $COMMAND_FORMAT$ is replaced by either the DHCP or the static snippet.
		/// </summary>
		private const string CommandFormat = @"$ErrorActionPreference = ""Stop""

Start-Sleep -s 2

try
{

    $interface = Get-NetIPInterface -InterfaceIndex $INDEX$ -AddressFamily ""IPv4""
    $COMMAND_FORMAT$
}
catch
{
    $message = $_.Exception.ToString()
    $timeStamp = Get-Date -f ""yyyy.MM.dd HH:mm:ss""
    ""$timeStamp $message"" >> ""$LOG_PATH$""
}";

		public NicInstallAction()
		{
			// Because this defaults to true, validation and comparison use __RegIPv4Config unless
			// the caller turns it off.
			__RegIpv4Comparison = true;
		}

		/// <summary>
		///     Gets or sets host port, containing one IP address.
		/// </summary>
		public iSCSIPort HostPort { get; set; }

		/// <summary>
		///     Gets or sets a value indicating whether to identify port by MAC address rather than DeviceId.
		/// </summary>
		public bool __IdentifyByMAC { get; set; }

		/// <summary>
		///     Gets or sets a value indicating whether to use regional IPv4 config instead of Loaded IPv4 config.
		/// </summary>
		public bool __RegIpv4Comparison { get; set; }

		/// <summary>
		///     Validates that action has all parameters required to execute.
		/// </summary>
		public override bool ValidateParameters()
		{
			var result = base.ValidateParameters();

			try
			{
				if (HostPort == null)
					throw new ActionParameterException("Parameter: HostPort");

				// Only the identifier that Execute will use in its WMI filter is required:
				// DeviceId normally, or MacAddress when __IdentifyByMAC is set.
				if (!__IdentifyByMAC && string.IsNullOrWhiteSpace(HostPort.DeviceId))
					throw new ActionParameterException("Parameter: DeviceId");

				if (__IdentifyByMAC && string.IsNullOrWhiteSpace(HostPort.MacAddress))
					throw new ActionParameterException("Parameter: MacAddress");

				// This selection must match the one in Execute, so that the configuration checked
				// here is the one applied there.
				var config = __RegIpv4Comparison ? HostPort.__RegIPv4Config : HostPort.Config;
				if (config == null)
					throw new ActionParameterException("Parameter: Config or __RegIPv4Config");

				if (config.DhcpEnabled)
					throw new ActionParameterException("Parameter: DhcpEnabled");

				// All four lists must be non-null, with exactly one address and one subnet.
				// Gateway and DNS lists may be empty, and Execute handles that case.
				if (new[] {config.IpAddress, config.IpSubnet, config.DefaultGateway, config.DnsServer}.Any(list => list == null)
				    || config.IpAddress.Length != 1
				    || config.IpSubnet.Length != 1
				)
					throw new ActionParameterException("Parameter: IpAddress or IpSubnet");
			}
			catch (Exception ex)
			{
				DeploymentLog.Write(ex);
				throw;
			}

			return result;
		}

		/// <summary>
		///     Executes action.
		/// </summary>
		/// <returns>Returns action result.</returns>
		public override NicInstallResult Execute()
		{
			var response = base.Execute() ?? new NicInstallResult();
			try
			{
				var proxy = ManagementProxy.Connect(ComputerName, Credential);

				// In the WQL string literal, DeviceId gets backslashes and quotes escaped, so
				// PCI\VEN becomes PCI\\VEN. A MAC address is first normalised and then reformatted
				// to the form WMI stores.
				var condition = __IdentifyByMAC
					? $"MACAddress='{MacAddress.ToFormattedString(MacAddress.ToSimpleString(HostPort.MacAddress))}'"
					: $"DeviceId='{HostPort.DeviceId.Replace(@"\", @"\\").Replace("'", @"\'")}'";

				// Single throws when no adapter, or more than one adapter, matches the filter.
				var nic = proxy.GetInstances<Win32_NetworkAdapter>(condition).Single();
				var nic_config = proxy.GetNetIpConfiguration(nic.InterfaceIndex);

				// Save initial network state
				var initialPort = ConvertToPort(nic, nic_config);
				// ActualHostPort reports the state from before any change, not the result of the
				// script.
				response.ActualHostPort = initialPort;

				var expectedConfig = __RegIpv4Comparison ? HostPort.__RegIPv4Config : HostPort.Config;
				var actualConfig = __RegIpv4Comparison ? initialPort.__RegIPv4Config : initialPort.Config;

				var dhcp = actualConfig.DhcpEnabled;
				var dhcpChanged = expectedConfig.DhcpEnabled && !dhcp;
				var ipConfigChanged = !dhcpChanged && (dhcp || !actualConfig.IpAddress.SequenceEqual(expectedConfig.IpAddress) || !actualConfig.IpSubnet.SequenceEqual(expectedConfig.IpSubnet));
				var defaultGatewayChanged = !dhcpChanged && (dhcp || !actualConfig.DefaultGateway.SequenceEqual(expectedConfig.DefaultGateway));
				var dnsServerChanged = !dhcpChanged && (dhcp || !actualConfig.DnsServer.SequenceEqual(expectedConfig.DnsServer));

				// NIC state needs to be changed 
				if (dhcpChanged | ipConfigChanged | defaultGatewayChanged | dnsServerChanged)
				{
					// Command to run
					var command = (dhcpChanged ? CommandFormat.Replace(@"$COMMAND_FORMAT$", DhcpCommandFormat) : CommandFormat.Replace(@"$COMMAND_FORMAT$", StaticCommandFormat))
						.Replace(@"$INDEX$", string.Format("{0}", nic.InterfaceIndex))
						.Replace(@"$LOG_PATH$", string.Format(LogPathFormat, proxy.WindowsDirectory));

					if (!dhcpChanged)
					{
						command = command.Replace(@"$IP_ADDRESS$", string.Format("{0}", expectedConfig.IpAddress.First()))
							.Replace(@"$PREFIX_LEN$", string.Format("{0}", IPNetwork.CalculateCidr(expectedConfig.IpSubnet.First())));

						var noGateway = expectedConfig.DefaultGateway.Length == 0;
						// With an empty gateway list, the placeholder becomes empty and no default
						// gateway is set.
						command = command.Replace(@"$GATEWAY$", noGateway ? "" : string.Format(@"-DefaultGateway ""{0}""", expectedConfig.DefaultGateway.First()));

						var noDns = expectedConfig.DnsServer.Length == 0;
						command = command.Replace("$DNS_ADDRS$", noDns ? "-ResetServerAddresses" : "-ServerAddresses(" + string.Join(",", expectedConfig.DnsServer.Select(d => $@"""{d}""")) + ")");
					}

					// Base64 encoded to use nested commands on cmd.exe
					var encodedCommand = Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(command));
					var commandLine = "powershell.exe -EncodedCommand " + encodedCommand;

					proxy.CreateProcess(commandLine);

					// Query NIC details
					Thread.Sleep(6000);

					// Windows server timeout issues
					var start = DateTime.Now;
					while (true)
					{
						try
						{
							// While the adapter is being reconfigured, the read can fail. Failures
							// are retried every ScopeReconnectWaitTimeout until more than
							// ScopeReconnectTimeout has elapsed, and then the last exception is
							// rethrown.
							nic_config = proxy.GetNetIpConfiguration(nic.InterfaceIndex);
							break;
						}
						catch (Exception)
						{
							if ((DateTime.Now - start).TotalMilliseconds > ScopeReconnectTimeout)
								throw;
						}

						Thread.Sleep(ScopeReconnectWaitTimeout);
					}
				}
			}
			catch (Exception ex)
			{
				DeploymentLog.Write(ex);
				throw;
			}

			// Success is set only when no exception escaped, including the case where the adapter
			// already matched and nothing ran.
			response.State = ResultState.Success;
			return response;
		}

		/// <summary>
		///     Converts output into iSCSI port.
		/// </summary>
		public static iSCSIPort ConvertToPort(Win32_NetworkAdapter adapter, NetIpConfiguration netIpConfig)
		{
			long speed = 0; // Unknown

			// Missing sections are tolerated. A null interface counts as DHCP off, and a null list
			// becomes an empty array.
			var dhcp = netIpConfig.Ipv4Interface?.Dhcp ?? false;
			var ips = netIpConfig.IpAddresses?.Where(a => a.IsIpv4 && a.IpAddress != null).Select(a => a.IpAddress).ToArray() ?? new System.Net.IPAddress[0];
			// Each IPv4 prefix length is converted to a dotted mask, so 24 becomes 255.255.255.0.
			var masks = netIpConfig.IpAddresses?.Where(a => a.IsIpv4).Select(m => IPNetwork.ToNetmask(m.PrefixLength)).ToArray() ?? new System.Net.IPAddress[0];
			var gws = netIpConfig.DefaultGateways?.Where(ip => ip.IsIpv4()).ToArray() ?? new System.Net.IPAddress[0];
			var dns = netIpConfig.DnsServers?.Where(ip => ip.IsIpv4()).ToArray() ?? new System.Net.IPAddress[0];

			var cfg = new iSCSIPortConfig(speed, dhcp, ips, masks, gws, dns);
			// The same cfg instance is passed for both configuration arguments.
			return new iSCSIPort(adapter.NetConnectionId, adapter.Name, adapter.DeviceId, 0, adapter.MacAddress, cfg, cfg);
		}
	}
}
