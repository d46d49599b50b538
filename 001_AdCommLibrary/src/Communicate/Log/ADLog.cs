/*
 * Reads the device's log lines as a list of strings with a single LOG QUERY command; every other
 * operation throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using AdCommLibrary.AndroidSocket.MutilConnect;
using AdCommLibrary.Model;
using System.Net.Sockets;
using AdCommLibrary.Enum;
using Newtonsoft.Json;


namespace AdCommLibrary.Communicate.Log
{
    /// <summary>
    /// Android log manager class
    /// </summary>
    public class ADLog : BaseCommunicate
    {
        //Log query socket object
        private Socket socketQuery;


        /// <summary>
        /// Android log manager class
        /// </summary>
        /// <param name="serialNumber">Android device serial number</param>
        public ADLog(string serialNumber)
            : base(serialNumber)
        { }

        public override string Delete(object deleteObject)
        {
            throw new NotSupportedException();
        }


        public override string Export(string targetPath, object exportObject)
        {
            throw new NotSupportedException();
        }


        public override string Import(object importObject)
        {
            throw new NotSupportedException();
        }


        public override T Query<T>()
        {
            // No try/catch surrounds the request, so socket or JSON errors reach the caller.
            socketQuery = SocketFactory.getInstence().GetSocket(SerialNumber);


            string exchangeJson = base.CreateNoParamsJsonCommand(CommunicateCategory.LOG, EnumOperate.QUERY);
            string strRevData = GetSocketQueryContent(socketQuery, exchangeJson);


            List<String> logList = new List<String>();
            // An empty reply or 0003 leaves the empty list created above, so a lack of data
            // returns an empty list rather than null.
            if (!string.IsNullOrEmpty(strRevData) && strRevData != "0003")
            {
                logList = JsonConvert.DeserializeObject<List<String>>(strRevData);
            }


            // T must be exactly List<string>, because Convert.ChangeType cannot turn a list into
            // any other type.
            return (T)Convert.ChangeType(logList, typeof(T));
        }


        public override void StopQuery()
        {
            throw new NotSupportedException();
        }
    }
}
