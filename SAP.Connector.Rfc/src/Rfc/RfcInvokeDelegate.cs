namespace SAP.Connector.Rfc
{
    /// <summary>
    /// Represents the method that will handle the callback of managed method invocation.
    /// </summary>
    /// <param name="proxy">The SAP client instance.</param>
    /// <param name="method">The method name of the invocation.</param>
    /// <param name="methodParamsIn">The input parameter array of the method invocation.</param>
    /// <returns>The output parameter array of the method invocation.</returns>
    internal delegate object[] RfcInvokeDelegate(SAPClient proxy, string method, object[] methodParamsIn);
}
