/*
 * Names a target platform: its identifier and version, written as "Identifier X.Y".
 */
using System;
using System.Globalization;

namespace Microsoft.VisualStudio.DesignTools.Utility
{
    [Serializable]
    public class PlatformIdentifier
    {
        public PlatformIdentifier(string identifier, Version version)
        {
            Identifier = identifier;
            Version = version;
        }

        public string Identifier { get; }

        public Version Version { get; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} {1}", Identifier, Version);
        }
    }
}
