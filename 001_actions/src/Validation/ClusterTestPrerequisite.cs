#region Using_Directives

using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization.Configuration;

using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

#endregion Using_Directives

namespace EvveVex.SmartDeployment.Actions.Validation
{
	/// <summary>
	/// Prerequisite result type for Failover Cluster tests.
	/// </summary>
	public class ClusterTestResult : PowerShellPrerequisiteResult
	{
		/// <summary>
		/// Path and filename of the HTML file where the cluster report is stored.
		/// </summary>
		public FileInfo ReportFile { get; set; }

		/// <summary>
		/// Flags set if any problem was detected in the tests.
		/// </summary>
		public ValidationStatusBitMask ValidationResult { get; set; }

		/// <summary>
		/// Aggregated test result.
		/// </summary>
		public string Result { get; set; }

		/// <summary>
		/// Result text if any other sub-detail can be retrieved from the report.
		/// </summary>
		public string ResultDescription { get; set; }

		/// <summary>
		/// A simplified test result return with three possible values.
		/// </summary>
		public AggregateResult AggregateResult { get; set; }
	}

	/// <summary>
	/// Prerequisite to test a set of nodes to see if it can be a cluster of nodes. The nodes may not be in a cluster yet.
	/// We test them and come back with a report to inform on how ready this system is.
	/// </summary>
	public class ClusterTestPrerequisite : PowerShellPrerequisite<ClusterTestResult>
	{
		#region Properties
		/// <summary>
		/// Name of cluster if validating an existing cluster.
		/// </summary>
		public string ClusterName { get; set; }

		/// <summary>
		/// Cluster node names in an array If we are testing a set of nodes to form a cluster
		/// </summary>
		public string[] NodeList { get; set; }
		#endregion

		#region Public_Methods
		/// <summary>
		/// Override to validate the parameters
		/// </summary>
		public override bool ValidateParameters()
		{
			bool result = base.ValidateParameters();

			try
			{
				// Validate cluster name
				if (string.IsNullOrWhiteSpace(ClusterName))
				{
					// Validate node list fully
					if (NodeList == null || NodeList.Length == 0 ||
						NodeList.Any(string.IsNullOrWhiteSpace) ||
						NodeList.Distinct(StringComparer.OrdinalIgnoreCase).Count() != NodeList.Length)
					{
						throw new ActionParameterException("Parameter: NodeList");
					}
				}

				// Validate module list
				if (ModuleList == null)
				{
					ModuleList = new System.Collections.Generic.List<Module>();
				}

				// Make sure FailoverClusterCmdlets is always included
				if (!ModuleList.Contains(Module.FailoverClusterCmdlets))
				{
					ModuleList.Add(Module.FailoverClusterCmdlets);
				}
			}
			catch (Exception ex)
			{
				//Log the exception with deployment log
				DeploymentLog.Write(ex);
				throw;
			}

			return result;
		}

		/// <summary>
		/// Execute the test, and parse its result.
		/// </summary>
		public override ClusterTestResult Execute()
		{
			ClusterTestResult result;
			try
			{
				result = __Execute();

				// Convert result to filename of the HTML report!
				if (result == null || !(result.RawResult is FileInfo))
				{
					throw new NullReferenceException();
				}

				// Convert raw result to a file reference
				result.ReportFile = (FileInfo)result.RawResult;

				// Validate the result report
				if (!result.ReportFile.Exists)
				{
					// The report file does not exist
					throw new FileNotFoundException();
				}

				// Get the HTML report XML file, i.e. we know the HTML is the main report.
				// The XML holds some useful details
				string xmlFile = Path.ChangeExtension(result.ReportFile.FullName, ".xml");
				if (!File.Exists(xmlFile))
				{
					throw new FileNotFoundException();
				}

				XmlDocument doc = new XmlDocument();
				doc.Load(xmlFile);

				// Check for errors
				XmlNode selectSingleNode = doc.SelectSingleNode("//Channel[@Type='Primary']/ValidationResult/Value");
				if (selectSingleNode == null)
				{
					throw new NullReferenceException();
				}

				ValidationStatusBitMask valResult = ValidationStatusBitMask.None;
				Enum.TryParse(selectSingleNode.InnerText, out valResult);

				result.AggregateResult = AggregateResult.Failed;

				if ((valResult & ValidationStatusBitMask.ClusterValidation_HasFailures) != 0)
				{
					result.State = ResultState.Failed;
				}
				else
				{
					result.State = ResultState.Passed;
					if ((valResult & ValidationStatusBitMask.ClusterValidation_HasWarnings) != 0)
					{
						result.AggregateResult = AggregateResult.Warning;
					}
					else
					{
						result.AggregateResult = AggregateResult.Passed;
					}
				}

				result.ValidationResult = valResult;

				// Get result details
				XmlNode selectSingleNode1 = doc.SelectSingleNode("//Channel[@Type='Primary']/Result/Value");
				if (selectSingleNode1 != null)
				{
					string testResult = selectSingleNode1.InnerText;
					if (testResult == "Warn")
					{
						result.State = ResultState.Passed;
						result.AggregateResult = AggregateResult.Warning;
					}

					result.Result = testResult;
				}

				// Get the message, if any
				XmlNode selectSingleNode2 = doc.SelectSingleNode("//Channel[@Type='ToDoList']/Message");
				if (selectSingleNode2 != null)
				{
					result.ResultDescription = selectSingleNode2.InnerText;
				}
			}
			catch (Exception ex)
			{
				//Log the exception with deployment log
				DeploymentLog.Write(ex);
				throw;
			}

			return result;
		}
		#endregion Public_Methods
		#region Private_Methods

		private ClusterTestResult __Execute()
		{
			// Update serializer settings first
			Configuration executeConfiguration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

			XmlSerializerSection serializerSection = executeConfiguration.GetSection("system.xml.serialization/xmlSerializer") as XmlSerializerSection;
			if (serializerSection == null)
			{
			   throw new NullReferenceException();
			}

			bool valBefore = serializerSection.UseLegacySerializerGeneration;
			string sectionName = serializerSection.SectionInformation.SectionName;

			System.Action<bool> setLegacyMode = delegate(bool useLegacy)
			{
			   serializerSection.UseLegacySerializerGeneration = useLegacy;

			   // Save the settings
			   executeConfiguration.Save(ConfigurationSaveMode.Minimal, false);

			   // Force reload!
			   ConfigurationManager.RefreshSection(sectionName);
			};

			try
			{
			   // Run in legacy mode
			   setLegacyMode(true);

			   return base.Execute();
			}
			finally
			{
			   // Revert through callback
			   setLegacyMode(valBefore);
			}
		}

		#endregion Private_Methods
	}
}
