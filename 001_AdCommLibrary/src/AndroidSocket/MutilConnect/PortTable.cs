using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using ToolsHelper.SysLog;

namespace AdCommLibrary.AndroidSocket.MutilConnect
{
    public class PortTable
    {
        /// <summary>
        /// Port table collection
        /// </summary>
        IList<PortItem> _portTableList = new List<PortItem>();

        private PortTable()
        {
            InitTable();
        }

        /// <summary>
        /// Using port for global singleton instances
        /// </summary>
        public static readonly PortTable Instance = new PortTable();

        /// <summary>
        /// Port is used through system api check port is occupied, unused port is occupied in the absence of occupation by third parties.  
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        private bool PortInUse(int port)
        {
            bool inUse = false;
            IPEndPoint[] ipEndPoints = null;
            try
            {
                ipEndPoints = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("IPGlobalProperties exception:" + ex.Message);
            }
            if (ipEndPoints != null)
            {
                foreach (IPEndPoint endPoint in ipEndPoints)
                {
                    if (endPoint.Port == port)
                    {
                        inUse = true;
                        break;
                    }
                }
            }
            return inUse;
        }

        /// <summary>
        /// Gets a free port
        /// </summary>
        /// <returns></returns>
        public PortItem GetPortItem()
        {
            lock (_portTableList)
            {
                var portItem = _portTableList.Where(t =>
                {
                    if (PortInUse(t.CPort))//port is being occupied by other tools
                    {
                        t.IsUsing = true;
                        return false;
                    }

                    if (!t.IsUsing)  //find unused port 
                    {
                        t.IsUsing = true; //the port is set to occupy 
                        return true;
                    }
                    return false;
                }
                    ).FirstOrDefault();
                return portItem;
            }
        }

        /// <summary>
        /// by port release marked unused
        /// </summary>
        /// <param name="id"></param>
        public void Release(int id)
        {
            lock (_portTableList)
            {
                var query = _portTableList.Where(p => p.CPort == id);
                if (query != null && query.Count() > 0)
                {
                    foreach (var p in query)
                    {
                        p.IsUsing = false;
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// init port table
        /// </summary>
        private void InitTable()
        {
            for (int i = 0; i < 1000; i++)
            {
                PortItem item = new PortItem();
                item.Id = i;
                item.SPort = 53518;
                item.CPort = 53518 + i;
                item.IsUsing = false;
                _portTableList.Add(item);
            }
        }
    }
}
