/*
 * Reads the Property table of an MSI package into a name-to-value dictionary. ValidateParameters
 * only checks that the package file exists. Execute then creates the Windows Installer COM object
 * from its ProgID, opens the package, runs a query over the Property table, and finds where the
 * Property and Value columns sit in each row. Each row is copied into the result and released at
 * once. The remaining COM objects are released in a finally block on both success and failure.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

// ReSharper disable InconsistentNaming

namespace EvveVex.SmartDeployment.Actions.Installation
{
    /// <summary>
    /// Known MSI properties
    /// </summary>
    public class MsiProperties
    {
        /// <summary>
        /// Each constant's value equals its own name, so it can be used directly as a key into the
        /// Properties dictionary.
        /// </summary>
        public const string ProductCode = nameof(ProductCode);
        public const string ProductLanguage = nameof(ProductLanguage);
        public const string Manufacturer = nameof(Manufacturer);
        public const string ProductVersion = nameof(ProductVersion);
        public const string ProductName = nameof(ProductName);
        public const string UpgradeCode = nameof(UpgradeCode);
    }
    
    /// <summary>
    /// Get properties result
    /// </summary>
    public class GetMsiPropertiesInstallResult : ActionResult
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public GetMsiPropertiesInstallResult()
        {
            // The dictionary is created here so the Add calls in Execute work on a fresh result;
            // the setter is private, so callers can only fill it.
            Properties = new Dictionary<string, object>();
        }

        /// <summary>
        /// Resulting properties
        /// </summary>
        public Dictionary<string, object> Properties { get; private set; }
    }

    /// <summary>
    /// Get MSI properties action
    /// </summary>
    public class GetMsiPropertiesInstallAction : SmartDeployment.Common.Entity.Action<GetMsiPropertiesInstallResult>
    {
        private const string InstallerProgId = "WindowsInstaller.Installer";
        private const string PropertySqlQuery = "SELECT Property, Value FROM Property";

        /// <summary>
        /// DSM MSI file path
        /// </summary>
        public string MsiPackage { get; set; }

        /// <summary>
        /// Specifies whether the install action parameters are valid.
        /// </summary>
        /// <returns name="result">True if the action parameters are valid, false otherwise.</returns>
        public override bool ValidateParameters()
        {
            bool result = base.ValidateParameters();

            try
            {
                // check if DSM MSI path valid
                if (!System.IO.File.Exists(MsiPackage))
                {
                    // File.Exists returns false for null, empty or missing paths, so each of those
                    // cases fails here.
                    throw new ActionParameterException("Parameter: MsiDatabase");
                }
            }
            catch (ActionParameterException ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <returns>Result of the action execution.</returns>
        public override GetMsiPropertiesInstallResult Execute()
        {
            GetMsiPropertiesInstallResult result = base.Execute() ?? new GetMsiPropertiesInstallResult();

            // These are declared outside the try so the finally block can release whichever
            // objects were created before any failure.
            WindowsInstaller.Installer installer = null;
            WindowsInstaller.Database database = null;
            WindowsInstaller.View view = null;
            WindowsInstaller.Record record = null;

            try
            {
                installer = (WindowsInstaller.Installer)Activator.CreateInstance(Type.GetTypeFromProgID(InstallerProgId));

                database = installer.OpenDatabase(MsiPackage, 0);
                view = database.OpenView(PropertySqlQuery);
                // The query has no parameters, so null is passed.
                view.Execute(null);

                var properties = new Dictionary<string, int>();
                
                // This record holds the column names of the query. The loop maps each name to its
                // field number, which starts at 1, so for this query Property maps to 1 and Value
                // to 2.
                record = view[WindowsInstaller.MsiColumnInfo.msiColumnInfoNames];
                for (int i = 1; i <= record.FieldCount; i++)
                {
                    // Add throws if two columns share a name.
                    properties.Add(record[i], i);
                }

                // Fetch returns null once the rows run out, which ends the loop.
                for (var row = view.Fetch(); row != null; row = view.Fetch())
                {
                    try
                    {
                        // A property name that appears twice makes Add throw. That exception is
                        // logged and rethrown like any other failure.
                        result.Properties.Add(row[properties["Property"]], row[properties["Value"]]);
                    }
                    finally
                    {
                        // Each row is released right away so that a long table does not keep many
                        // COM objects alive.
                        Marshal.FinalReleaseComObject(row);
                    }
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }
            finally
            {
                // Objects are released in reverse order of creation, and the view is closed before
                // its own release.
                if (record != null) Marshal.FinalReleaseComObject(record);
                if (view != null)
                {
                    view.Close();
                    Marshal.FinalReleaseComObject(view);
                }
                if (database != null) Marshal.FinalReleaseComObject(database);
                if (installer != null) Marshal.FinalReleaseComObject(installer);
            }

            // This is reached only when no exception was rethrown.
            result.State = ResultState.Success;

            return result;
        }
    }
}
