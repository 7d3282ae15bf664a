/*
 * The qualifiers of a modern (package resource index) resource: scale and qualifier text, compared by value.
 */
using System;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    /// <summary>
    /// Holds a resource's scale and qualifier and compares them by value: two instances are equal
    /// when their scales match and their qualifiers match ordinally, so case counts.
    /// </summary>
    [Serializable]
    public class ModernResourceInfo : IEquatable<ModernResourceInfo>
    {
        public ModernResourceInfo(int scale, string qualifier)
        {
            Scale = scale;
            Qualifier = qualifier;
        }

        public int Scale { get; }

        public string Qualifier { get; }

        public override bool Equals(object obj)
        {
            return Equals(obj as ModernResourceInfo);
        }

        public bool Equals(ModernResourceInfo other)
        {
            return other != null && Scale == other.Scale && string.Equals(Qualifier, other.Qualifier, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            // A null qualifier hashes as empty instead of throwing, and equal instances share
            // scale and qualifier, so their hashes agree.
            return Scale ^ (Qualifier ?? string.Empty).GetHashCode();
        }
    }
}
