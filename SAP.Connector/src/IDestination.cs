namespace SAP.Connector
{
    /// <summary>
    /// Interface for an SAP destination.
    /// </summary>
    public interface IDestination : System.ComponentModel.IComponent
    {
        /// <summary>
        /// Get the destination's connection string.
        /// </summary>
        string ConnectionString { get; }
    }
    /// <summary>
    /// Interface for an object holding an SAP destination.
    /// </summary>
    public interface IDestinationHolder
    {
        /// <summary>
        /// Get the destination object.
        /// </summary>
        IDestination Internal { get; }
    }
}
