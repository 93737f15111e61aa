/*
 * Asks a VIM service which roles the connected user holds on the root inventory folder, reading
 * that folder's effectiveRole property through the property collector. When the property comes
 * back without a value, the fault recorded for it, if any, is turned into a chained message by
 * GetFaultMessage and thrown. Otherwise the role ids are stored and the result is marked
 * Completed, and any failure is logged and rethrown.
 */
using System;

using VimApi;

using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Vim;

namespace EvveVex.SmartDeployment.Actions.Vim
{
    public class GetVimRootEffectiveRoleInstallResult : VimActionResult
    {
        public int[] EffectiveRole { get; set; }
    }

    public class GetVimRootEffectiveRoleInstallAction : VimAction<GetVimRootEffectiveRoleInstallResult>
    {
        public override GetVimRootEffectiveRoleInstallResult Execute()
        {
            // A null from base.Execute is replaced by a new result.
            var result = base.Execute() ?? new GetVimRootEffectiveRoleInstallResult();

            try
            {
               // Root folder of the inventory                
                using (var proxyClient = VimProxy.Connect(ComputerName, Credential))
                {
                    var rootFolder = proxyClient.ServiceContent.rootFolder;

                    // Get Properties of the rootFolder Folder
                    // https://vdc-repo.vmware.com/vmwb-repository/dcr-public/9b33d0c2-d68c-470c-8907-372b31dae104/749d634b-8246-499e-a7b6-9db147cf34c7/doc/vim.Folder.html
                    // From retrieveProperties() on vim.ServiceInstance.PropertyCollector (2) - vim.ServiceInstance to get propertyCollector (Retrieves service instance information.)
                    // Type: Folder
                    // Properties
                    // - effectiveRole
                    //     Indicates whether or not the caller has the specified roles for the entity. 
                    // https://vdc-repo.vmware.com/vmwb-repository/dcr-public/9b33d0c2-d68c-470c-8907-372b31dae104/749d634b-8246-499e-a7b6-9db147cf34c7/doc/vmodl.PropertyCollector.html
                    var getPropertiesSpec = new PropertyFilterSpec
                    {
                        // https://vdc-repo.vmware.com/vmwb-repository/dcr-public/9b33d0c2-d68c-470c-8907-372b31dae104/749d634b-8246-499e-a7b6-9db147cf34c7/doc/vmodl.PropertyCollector.ObjectSpec.html
                        objectSet = new[]
                        {
                            new ObjectSpec
                            {
                                // The single object spec names only the root folder and sets no
                                // traversal, so only that object is read.
                                obj = rootFolder
                            }
                        },
                        // https://vdc-repo.vmware.com/vmwb-repository/dcr-public/9b33d0c2-d68c-470c-8907-372b31dae104/749d634b-8246-499e-a7b6-9db147cf34c7/doc/vmodl.PropertyCollector.Spec.html
                        propSet = new[]
                        {
                            // https://vdc-repo.vmware.com/vmwb-repository/dcr-public/9b33d0c2-d68c-470c-8907-372b31dae104/749d634b-8246-499e-a7b6-9db147cf34c7/doc/vmodl.PropertyCollector.PropertySpec.html
                            new PropertySpec
                            {
                                // The property type is taken from the folder reference itself, and
                                // only effectiveRole is requested, so the answer holds at most one
                                // property.
                                type = rootFolder.type,
                                pathSet = new[]
                                {
                                    "effectiveRole"
                                }
                            }
                        }
                    };

                    // https://vdc-repo.vmware.com/vmwb-repository/dcr-public/9b33d0c2-d68c-470c-8907-372b31dae104/749d634b-8246-499e-a7b6-9db147cf34c7/doc/vim.ServiceInstance.PropertyCollector.html
                    // https://vdc-repo.vmware.com/vmwb-repository/dcr-public/9b33d0c2-d68c-470c-8907-372b31dae104/749d634b-8246-499e-a7b6-9db147cf34c7/doc/vmodl.dataobject.ObjectContent.html
                    var objects = proxyClient.Client.RetrieveProperties(proxyClient.ServiceContent.propertyCollector, new[] { getPropertiesSpec });
                    // One object was asked for, so objects[0] is the folder. An empty answer is
                    // reported with the folder's type and value in the form type:value.
                    if (objects == null || objects.Length == 0 || objects[0] == null)
                        throw new Exception(string.Format(Properties.Resources.VimFailedGetObject, string.Format("{0}:{1}", rootFolder.type, rootFolder.Value)));

                    var rootFolderObject = objects[0];
                    // When the property value is absent, a fault in the first missingSet entry
                    // replaces the generic message, but only if it yields a non-blank message.
                    if (rootFolderObject.propSet == null || rootFolderObject.propSet.Length == 0 || rootFolderObject.propSet[0] == null || rootFolderObject.propSet[0].val == null)
                    {
                        var message = string.Format(Properties.Resources.VimFailedGetObjectProperties, string.Format("{0}:{1}", rootFolder.type, rootFolder.Value));
                        if (rootFolderObject.missingSet != null && rootFolderObject.missingSet.Length > 0 && rootFolderObject.missingSet[0] != null && rootFolderObject.missingSet[0].fault != null)
                        {
                            var faultMessage = GetFaultMessage(rootFolderObject.missingSet[0].fault);
                            if (!string.IsNullOrWhiteSpace(faultMessage))
                                message = faultMessage;
                        }

                        throw new Exception(message);
                    }

                    // The value is cast straight to int[], the list of role ids.
                    result.EffectiveRole = (int[])rootFolderObject.propSet[0].val;

                    result.State = ResultState.Completed;
                }
            }
            catch (Exception e)
            {
                DeploymentLog.Write(e);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Builds a message from a fault and its chain of causes, recursing through faultCause.
        /// With a fault object, the text is its type name, followed by a colon and the localized
        /// message when that is not blank; a cause is appended after an arrow only when its own
        /// message is not blank. For example, a fault of type Outer with message denied, caused by
        /// a fault of type Inner with no message, gives "Outer: denied &lt;-- Inner". Without a
        /// fault object, only the localized message is returned, which may be null.
        /// </summary>
        private string GetFaultMessage(VimApi.LocalizedMethodFault localizedFault)
        {
            string message;

            if (localizedFault.fault != null)
            {
                if (!string.IsNullOrWhiteSpace(localizedFault.localizedMessage))
                    message = string.Format("{0}: {1}", ((VimApi.MethodFault)localizedFault.fault).GetType().Name, localizedFault.localizedMessage);
                else
                    message = ((VimApi.MethodFault)localizedFault.fault).GetType().Name;

                if (localizedFault.fault.faultCause != null)
                {
                    var causedMessage = GetFaultMessage(localizedFault.fault.faultCause);
                    if (!string.IsNullOrWhiteSpace(causedMessage))
                        message = string.Format("{0} <-- {1}", message, causedMessage);
                }
            }
            else
            {
                message = localizedFault.localizedMessage;
            }

            return message;
        }
    }
}
