/*
 * The data points of one telemetry event.
 */
using System.Collections.Generic;

namespace Microsoft.VisualStudio.DesignTools.Utility.Telemetry
{
    public class DataPointCollection : List<DataPoint>
    {
    }
}
