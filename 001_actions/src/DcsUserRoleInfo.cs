/*
 * Exposes three fixed role identifiers through static getters. Each getter returns a readonly Guid
 * parsed from a constant string during type initialization, so every call yields the same value
 * and callers cannot replace it.
 */
using System;

namespace EvveVex.SmartDeployment.Actions
{
	public class DcsUserRoleInfo
	{
		public static Guid OwnersRoleId
		{
			get
			{
				return DcsUserRoleInfo.Owners;
			}
		}

		public static Guid ReadersRoleId
		{
			get
			{
				return DcsUserRoleInfo.Readers;
			}
		}

		public static Guid VVolManagersRoleId
		{
			get
			{
				return DcsUserRoleInfo.VVolManagers;
			}
		}

		private static readonly Guid Owners = new Guid( "DAD4B92D-BFC8-4628-A313-51D8B2F57083" );

		private static readonly Guid Readers = new Guid( "B1210FAD-5DAC-4a7b-B3D6-EEB8DFFE1F7A" );

		private static readonly Guid VVolManagers = new Guid( "E1077253-9FD3-4460-A39A-7A13AF1E885E" );
	}
}
