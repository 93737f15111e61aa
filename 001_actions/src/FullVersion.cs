/*
 * A value-style version record in which version, service pack, edition and server flag are
 * compared field by field.
 */
using System;

namespace EvveVex.SmartDeployment.Actions
{
	public class FullVersion
	{
		public FullVersion()
		{
			// Starting from an empty Version keeps Equals and GetHashCode from dereferencing null
			// until a caller assigns null.
			this.Version = new Version();
		}

		public Version Version { get; set; }

		public int SP { get; set; }

		public Edition Edition { get; set; }

		public bool IsServer { get; set; }
		
		public bool Equals( FullVersion fullVersion )
		{
			if (fullVersion == null)
			{
				return false;
			}

			return this.Version.Equals( fullVersion.Version )
				   && ( this.SP == fullVersion.SP )
				   && ( this.Edition == fullVersion.Edition )
				   && ( this.IsServer == fullVersion.IsServer );
		}

		public override int GetHashCode()
		{
			// XOR mixes the fields, with SP bit-inverted and IsServer converted to 0 or 1. Objects
			// that are equal under Equals get equal hashes.
			return this.Version.GetHashCode() ^ ~this.SP ^ ( int )this.Edition ^ Convert.ToInt16( this.IsServer );
		}

		public override bool Equals( object fullVersion )
		{
			var tmp = fullVersion as FullVersion;
			return (tmp != null) && this.Equals( tmp );
		}
	}
}
