using System;
using System.Diagnostics.CodeAnalysis;

namespace EvveVex.SmartDeployment.Engine.Model
{
	/// <summary>
	/// Represents extended information about an action's execution, including failure reasons and successful operation details.
	/// </summary>
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	[Serializable]
	public class ActionDetails
	{
		/// <summary>
		/// Text doubles as the string form, through ToString and the implicit conversion.
		/// </summary>
		public string Text { get; set; }
		public string Link { get; set; }
		public ActionDetailsType Type { get; set; }

		/// <summary>
		/// Allows conversion 'ActionDetails details=s', where only Text field is required to be set.
		/// </summary>
		public static implicit operator ActionDetails(string text)
		{
			// Link stays null and Type keeps the enum's zero value.
			return new ActionDetails { Text = text };
		}

		/// <summary>
		/// Allows conversion 'string s=details', where only Text field will be converted.
		/// </summary>
		public static implicit operator string(ActionDetails details)
		{
			// details must not be null, or this throws a NullReferenceException.
			return details.Text;
		}

		/// <summary>
		/// Does string conversion implicitly, yielding Text field
		/// </summary>
		public override string ToString()
		{
			return Text;
		}
	}
}
