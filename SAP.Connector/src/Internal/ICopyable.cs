namespace SAP.Connector.Internal
{
    /// <summary>
    /// Interface for copying an object.
    /// </summary>
    public interface ICopyable
    {
        /// <summary>
        /// Copies this object's values to the target object.
        /// </summary>
        /// <param name="target">target object</param>
        void CopyTo(object target);
    }
}
