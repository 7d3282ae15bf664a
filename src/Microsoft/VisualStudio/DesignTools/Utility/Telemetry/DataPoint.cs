/*
 * One named value of a telemetry event.
 */
namespace Microsoft.VisualStudio.DesignTools.Utility.Telemetry
{
    /// <summary>
    /// Pairs a telemetry name with a value of any type, kept as given.
    /// </summary>
    public class DataPoint
    {
        public DataPoint(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }

        public override string ToString()
        {
            // Writes name=value, with a null Value concatenating as empty: PlatformIdentifier with
            // null gives "PlatformIdentifier=".
            return Name + "=" + Value;
        }
    }
}
