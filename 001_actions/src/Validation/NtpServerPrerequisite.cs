/*
 * Tests that an NTP server answers a single client request over UDP. The result records Ok, or
 * Error together with the caught exception; Execute never throws and does not call the base
 * Execute.
 */
using System;
using System.Net;
using System.Net.Sockets;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Validation
{
    public class NtpServerPrerequisiteResult : PrerequisiteResult
    {
        public Exception Exception { get; set; }
    }

    public class NtpServerPrerequisite : Prerequisite<NtpServerPrerequisiteResult>
    {
        public string NtpServer { get; set; }

        public override NtpServerPrerequisiteResult Execute()
        {
            var result = new NtpServerPrerequisiteResult();
            try
            {
                var ntpData = new byte[48];
                //LeapIndicator = 0 (no warning), VersionNum = 3, Mode = 3 (Client Mode)
                ntpData[0] = 0x1B;

                // Only the first resolved address is tried, and 123 is the standard NTP port. A
                // null or unresolvable name throws here and ends as Error.
                IPAddress addr = Dns.GetHostEntry(NtpServer).AddressList[0];
                var ipEndPoint = new IPEndPoint(addr, 123);

                using (var socket = new Socket(addr.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
                {
                    socket.Connect(ipEndPoint);
                    // Receive waits at most 3000 ms; a missing reply throws SocketException, which
                    // is caught below as Error.
                    socket.ReceiveTimeout = 3000;
                    socket.Send(ntpData);
                    socket.Receive(ntpData);
                    socket.Close();
                }

                // Offset 40 is where the seconds of the server's transmit timestamp start in the
                // 48-byte reply; State does not depend on this value.
                var intPart = (uint)BitConverter.ToUInt32(ntpData, 40);

                result.State = ResultState.Ok;
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(new Exception("There are problems with NTP server " + NtpServer + ".", ex));
                result.State = ResultState.Error;
                result.Exception = ex;
            }
            return result;
        }
    }
}
