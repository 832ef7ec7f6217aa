/*
 * Exception that carries a BAPIRETURN, taking its message from that return's Message and exposing
 * the return unchanged.
 */
using System;

namespace SAP.Connector
{
    public class BapiException : Exception
    {
        private BAPIRETURN bapiret;
        public BapiException(BAPIRETURN bapiret) : base(bapiret.Message)
        {
            this.bapiret = bapiret;
        }

        public BAPIRETURN BapiReturn
        {
            get { return bapiret; }
        }
    }
}
