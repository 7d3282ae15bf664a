/*
 * Records the changes made to a buffer since it was created or reset, and maps line/column positions of the original text.
 */
using System;
using System.Collections.Generic;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public interface IHostTextChangesTracker : IDisposable
    {
        bool HasChanged { get; }

        bool ContainsRangeDeletions { get; }

        IHostTextRange CreateChangeRange();

        IEnumerable<IHostTextRange> CreateChangeRanges();

        int GetOffsetInOriginalReference(int line, int column);

        bool IsChangedFromOriginalReference(int line, int column);

        void Reset();
    }
}
