/*
 * Defines the request and result shapes for listing an ESX server's storages: the action carries
 * the server and credentials, and the result carries an array of EsxStorage entries with free
 * space and capacity.
 */
using System;
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.TIN
{
    public class EsxStorage
    {
        public string Id { get; set; }
        public string Name { get; set; }

        public Decimal FreeSpaceGB { get; set; }
        public Decimal CapacityGB { get; set; }
    }

    public class TinEsxGetStoragesResult : RemotePowerShellActionResult
    {
        public EsxStorage[] Storages { get; set; }
    }

    public class TinEsxGetStoragesAction : RemotePowerShellAction<TinEsxGetStoragesResult>
    {
        public string EsxServer { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
    }
}
