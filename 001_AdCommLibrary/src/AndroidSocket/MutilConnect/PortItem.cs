namespace AdCommLibrary.AndroidSocket.MutilConnect
{
    public class PortItem
    {
        private int _id;
        /// <summary>
        /// incrementing id.
        /// </summary>
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private int _cPort;
        /// <summary>
        /// PC Port
        /// </summary>
        public int CPort
        {
            get { return _cPort; }
            set { _cPort = value; }
        }

        private int _sPort;
        /// <summary>
        /// Phone Port, fixed value
        /// </summary>
        public int SPort
        {
            get { return _sPort; }
            set { _sPort = value; }
        }

        private bool _isUsing;
        /// <summary>
        /// Port Is Using Now
        /// </summary>
        public bool IsUsing
        {
            get { return _isUsing; }
            set { _isUsing = value; }
        }
    }
}
