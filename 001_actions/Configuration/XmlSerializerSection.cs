// Stand-in for .NET Framework's System.Xml.Serialization.Configuration.XmlSerializerSection (System.Xml), which .NET 10
// lacks: the <system.xml.serialization><xmlSerializer> section of a program's configuration, written with .NET 10's
// System.Configuration. .NET Framework declared the section in machine.config; under .NET 10 the configuration of the
// program that runs ClusterTestPrerequisite must declare it. .NET 10's XmlSerializer has one way of generating its code
// only, so the setting is kept in the file and changes nothing else.
using System.Configuration;

namespace System.Xml.Serialization.Configuration
{
    /// <summary>
    /// The xmlSerializer configuration section.
    /// </summary>
    public sealed class XmlSerializerSection : ConfigurationSection
    {
        private const string UseLegacySerializerGenerationTag = "useLegacySerializerGeneration";

        /// <summary>
        /// Gets or sets whether the serializer generates its code the .NET Framework 1.x/2.0 way.
        /// </summary>
        [ConfigurationProperty(UseLegacySerializerGenerationTag, DefaultValue = false)]
        public bool UseLegacySerializerGeneration
        {
            get { return (bool)this[UseLegacySerializerGenerationTag]; }
            set { this[UseLegacySerializerGenerationTag] = value; }
        }
    }
}
