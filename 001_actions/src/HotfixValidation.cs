/*
 * Checks the versions of installed files against hotfix rules and returns the KB names of hotfixes
 * that appear missing. A rule is skipped when its file does not exist or when the file's
 * major.minor.build matches no key in its revision map.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace EvveVex.SmartDeployment.Actions
{
	public class HotfixValidation
	{
		public static string[] Validate( HotfixValidationRule[] rules )
		{
			if (rules == null) throw new ArgumentNullException( "rules" );

			// One bad entry (a null rule, a blank file name, a null map, or a null key or value)
			// rejects the whole array before any file is read.
			if (rules.Any( r => r == null || string.IsNullOrWhiteSpace( r.FileName ) || r.Revisions == null
								|| r.Revisions.Any( p => ( p.Key == null ) || ( p.Value == null ) ) ))
			{
				throw new ArgumentException( "rules" );
			}

			var missingHotfixKbs = new List<string>();

			foreach (HotfixValidationRule rule in rules)
			{
				if (!File.Exists( rule.FileName ))
				{
					continue;
				}

				var fileVersionInfo = FileVersionInfo.GetVersionInfo( rule.FileName );

				Version version = rule.Revisions.Keys.FirstOrDefault( v => CompareVersions( v, fileVersionInfo ) );

				if (version == null)
				{
					continue;
				}

				int[] hotfixRevisions = rule.Revisions[version];
				int fileRevision = fileVersionInfo.FilePrivatePart / 10000;

				// Revisions are grouped by dividing by 10000. For example, a file at 17514 is in
				// group 1. With revisions 17600 and 20650, group 1 is listed, so only 17600 is
				// checked, and because it is higher it adds the KB. If no group matched, every
				// higher revision would add it.
				bool canShortcut = !hotfixRevisions.Select( r => r / 10000 )
				                                   .Contains( fileRevision );

				foreach (int revision in hotfixRevisions)
				{
					if (((fileRevision == revision / 10000) || canShortcut) && (fileVersionInfo.FilePrivatePart < revision))
					{
						missingHotfixKbs.Add( rule.KbName );
					}
				}
			}

			return missingHotfixKbs.ToArray();
		}

		private static bool CompareVersions( Version version, FileVersionInfo versionInfo )
		{
			return ( version.Major == versionInfo.FileMajorPart )
				   && ( version.Minor == versionInfo.FileMinorPart )
				   && ( version.Build == versionInfo.FileBuildPart );
		}
	}
}
