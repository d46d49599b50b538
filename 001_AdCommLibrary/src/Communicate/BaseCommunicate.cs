using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using AdCommLibrary.AndroidSocket;
using AdCommLibrary.Enum;
using AdCommLibrary.Model;
using Newtonsoft.Json;
using ToolsHelper.SysLog;

namespace AdCommLibrary.Communicate
{
    /// <summary>
    /// Base of the classes that talk to the companion app of one device: builds the JSON commands,
    /// sends them over CoreAndroidSocket, and carries the skip, suspend and transfer events.
    /// </summary>
    public abstract class BaseCommunicate
    {
        public delegate void SingleTransferItemHandler(string itemName);
        public delegate void SingleTransferSuccessHandler(bool isSuccess, int successCount, int totalCount);
        public delegate void TransferProgressHandler(double progress);

        /// <summary>Raised before each item is sent or received, with its name.</summary>
        public event SingleTransferItemHandler SingleTransferItemEvent;
        /// <summary>Raised after each item with its result.</summary>
        public event SingleTransferSuccessHandler SingleTransferSuccessEvent;
        /// <summary>Raised with the percentage of the bytes moved so far.</summary>
        public event TransferProgressHandler TransferProgressEvent;

        private readonly CoreAndroidSocket _coreSocket = new CoreAndroidSocket();

        protected BaseCommunicate(string serialNumber)
        {
            SerialNumber = serialNumber;
        }

        /// <summary>Serial number of the device.</summary>
        public string SerialNumber { get; private set; }

        /// <summary>Socket layer shared by the file transfers of this instance.</summary>
        internal CoreAndroidSocket CoreSocket
        {
            get { return _coreSocket; }
        }

        /// <summary>Bytes moved and to move in the current transfer, and items moved.</summary>
        protected long CurrSize { get; set; }
        protected long TotalSize { get; set; }
        protected int CurrCount { get; set; }

        /// <summary>Ends the current transfer loop before its next item.</summary>
        public bool IsSkip
        {
            get { return _coreSocket.IsSkip; }
            set { _coreSocket.IsSkip = value; }
        }

        /// <summary>Holds the current transfer before its next item until it is set back and ResetThread is called.</summary>
        public bool IsSuspend
        {
            get { return _coreSocket.IsSuspend; }
            set { _coreSocket.IsSuspend = value; }
        }

        public void ResetThread()
        {
            _coreSocket.ResetThread();
        }

        protected void CheckSuspendThread()
        {
            _coreSocket.CheckSuspendThread();
        }

        public abstract T Query<T>();
        public abstract string Export(string targetPath, object exportObject);
        public abstract string Import(object importObject);
        public abstract string Delete(object deleteObject);
        public abstract void StopQuery();

        /// <summary>
        /// The JSON of a CommonOperate for the category and action, with the parameters if given.
        /// </summary>
        protected string CreateNoParamsJsonCommand(CommunicateCategory category, EnumOperate operate, Dictionary<string, string> paramDic = null)
        {
            CommonOperate commonOperate = new CommonOperate();
            commonOperate.Category = category.ToString();
            commonOperate.Action = operate.ToString();
            commonOperate.Params = paramDic != null ? new Dictionary<string, string>(paramDic) : new Dictionary<string, string>();
            return JsonConvert.SerializeObject(commonOperate);
        }

        /// <summary>
        /// Sends the command and returns the reply as text; "" when there is none.
        /// </summary>
        protected string GetSocketQueryContent(Socket socket, string json)
        {
            byte[] reply = GetBytesSocketQueryContent(socket, json, 10000);
            return reply == null ? "" : Encoding.UTF8.GetString(reply);
        }

        /// <summary>
        /// Sends the command and returns the reply's payload, waiting up to waitMillSeconds for it;
        /// null when there is none.
        /// </summary>
        protected byte[] GetBytesSocketQueryContent(Socket socket, string json, int waitMillSeconds)
        {
            try
            {
                return _coreSocket.GetBytes(json, socket, waitMillSeconds, 2);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Socket query exception:" + ex.Message);
                return null;
            }
        }

        /// <summary>Total size in bytes of the local files that exist.</summary>
        protected long GetLocalFileTotalSize(IEnumerable<string> files)
        {
            long total = 0;
            foreach (string file in files)
            {
                if (File.Exists(file))
                {
                    total += new FileInfo(file).Length;
                }
            }
            return total;
        }

        protected void OnSingleTransferItemEvent(string itemName)
        {
            if (SingleTransferItemEvent != null)
            {
                SingleTransferItemEvent(itemName);
            }
        }

        protected void OnSingleTransferSuccessEvent(bool isSuccess, int successCount, int totalCount)
        {
            if (SingleTransferSuccessEvent != null)
            {
                SingleTransferSuccessEvent(isSuccess, successCount, totalCount);
            }
        }

        protected void OnTransferProgressEvent(double progress)
        {
            if (TransferProgressEvent != null)
            {
                TransferProgressEvent(progress);
            }
        }
    }
}
