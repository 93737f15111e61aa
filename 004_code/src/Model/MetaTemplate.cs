/*
 * Default runs the base default, restores content from each Meta string through the base restore,
 * then calls SetMethods once; a normal RestoreContainer call also runs SetMethods after restoring.
 */
using System.IO;

namespace EvveVex.SmartDeployment.Engine.Model
{
	public abstract class MetaTemplate : TemplateBase
	{
		public abstract string[] Meta { get; }
		public abstract void SetMethods();

		public void LoadFromMeta(string meta)
		{
			using (var reader = new StringReader(meta))
			{
				base.RestoreContainer(reader);
			}
		}

		public sealed override void Default()
		{
			base.Default();

			foreach (var meta in Meta)
			{
				LoadFromMeta(meta);
			}

			SetMethods();
		}

		public sealed override void RestoreContainer(StringReader reader)
		{
			base.RestoreContainer(reader);
			SetMethods();
		}
	}
}
