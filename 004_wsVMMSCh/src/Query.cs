namespace wsVMMSCh
{
    //--------------------------------------------------------------
    /// <summary>
    /// Task for the WS worker thread.
    /// </summary>
    //--------------------------------------------------------------
    internal class Query
    {
        /// <summary>
        /// Fields are set by the caller and not validated here.
        /// </summary>
        public string Host;
        public string VmName;
        public string QueryString;
        public string QueryID;
        /// <summary>
        /// Unit of the timeout is set by whoever builds the query.
        /// </summary>
        public int Timeout;
    }
}
