using System;

namespace SAP.Connector
{
    /// <summary>
    /// Transaction ID of a tRFC or qRFC call: 24 characters and a terminating zero.
    /// </summary>
    [Serializable]
    public class RfcTID
    {
        private byte[] tid;

        /// <summary>
        /// Copies the TID the RFC library hands over.
        /// </summary>
        public RfcTID(IntPtr pTID)
        {
            tid = RfcConnectorLoader.GetRfcTIDUtil().PtrToTid(pTID);
        }

        private RfcTID(byte[] tid)
        {
            this.tid = tid;
        }

        /// <summary>
        /// Creates a new, unique TID.
        /// </summary>
        public static RfcTID NewTID()
        {
            return new RfcTID(RfcConnectorLoader.GetRfcTIDUtil().CreateNewTid());
        }

        public byte[] ToBytes()
        {
            return tid;
        }

        public override string ToString()
        {
            return RfcConnectorLoader.GetRfcTIDUtil().TidToString(tid);
        }
    }

    /// <summary>
    /// A qRFC call's place: its TID, the queue's name and the index in the queue.
    /// </summary>
    [Serializable]
    public class RfcQueueItem
    {
        private RfcTID tid;
        private string queueName;
        private int queueIndex;

        public RfcQueueItem(RfcTID tid, string queueName, int queueIndex)
        {
            this.tid = tid;
            this.queueName = queueName;
            this.queueIndex = queueIndex;
        }

        public RfcTID TID { get { return tid; } }
        public string QueueName { get { return queueName; } }
        public int QueueIndex { get { return queueIndex; } }
    }
}
