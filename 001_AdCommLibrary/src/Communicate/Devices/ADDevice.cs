/*
 * Checks that an Android device answers and reads its basic information and storage details into a
 * DeviceInfo held by the instance. ShakeHandDevice sends one handshake command and returns true
 * only when the reply is 0000. Query sends two commands in sequence, each on its own socket from
 * SocketFactory that is closed before the next step, and returns a numeric status. The DeviceInfo
 * must be supplied through the two-argument constructor or DeviceData before Query runs, because
 * Query writes into it rather than creating it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AdCommLibrary.AndroidSocket.MutilConnect;
using System.Net.Sockets;
using AdCommLibrary.Enum;
using AdCommLibrary.Model;
using Newtonsoft.Json;
using ToolsHelper.SysLog;


namespace AdCommLibrary.Communicate.Devices
{
    /// <summary>
    /// Device operates 
    /// </summary>
    public class ADDevice : BaseCommunicate
    {
        /// <summary>
        /// Device data
        /// </summary>
        private DeviceInfo _deviceData;
        /// <summary>
        /// Device data
        /// </summary>
        public DeviceInfo DeviceData
        {
            get { return _deviceData; }
            set { _deviceData = value; }
        }


        public ADDevice(string serialNumber)
            : base(serialNumber) { }


        /// <summary>
        /// Set the device object properties init
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="deviceInfo"></param>
        public ADDevice(string serialNumber, DeviceInfo deviceInfo)
            : base(serialNumber)
        {
            _deviceData = deviceInfo;
        }


        /// <summary>
        /// Handshake operation during device, to confirm whether the device is connected to the PC
        /// </summary>
        /// <returns>true:success to handshake</returns>
        public bool ShakeHandDevice()
        {
            // The socket is requested before the try so the finally block can close it. A null
            // socket returns false without sending anything.
            Socket socket = SocketFactory.getInstence().GetSocket(SerialNumber);
            string code = "";
            try
            {
                if (socket == null)
                    return false;


                //Set the command parameters
                string exchangeJson = CreateNoParamsJsonCommand(CommunicateCategory.DEVICE, EnumOperate.SHAKEHAND);
                //Query data
                byte[] buffer = GetBytesSocketQueryContent(socket, exchangeJson, 1000);


                // The reply is read as raw bytes and decoded as UTF-8; a null or empty buffer
                // leaves code empty.
                if (buffer != null && buffer.Length > 0)
                {
                    code = Encoding.UTF8.GetString(buffer);
                }
            }
            catch (Exception exception)
            {
                LogMessager.WriteInfo("Client ShakeHandDevice Exception:" + exception.Message);
            }
            finally
            {
                SocketFactory.getInstence().CloseDisposeSocket(socket, SerialNumber);
            }


            // An exception or an empty reply leaves code empty and gives false. Any other
            // non-empty reply except 0000 is logged with a marker line and also gives false.
            if (String.IsNullOrEmpty(code))
                return false;
            else
            {
                if (code == "0000")
                    return true;
                else
                {
                    LogMessager.WriteInfo("==============XXXX============");
                    return false;
                }
            }
        }


        public override T Query<T>()
        {
            // Status codes are 0 when the base data was read, -2 when its reply was empty, and -4
            // when that step threw. The storage step never changes the code, so 0 can be returned
            // even when DeviceStorage was not updated.
            int code = 0;
            Socket socketBaseData = SocketFactory.getInstence().GetSocket(SerialNumber);
            try
            {
                //Set the command parameters
                string baseDataJson = CreateNoParamsJsonCommand(CommunicateCategory.DEVICE, EnumOperate.QUERY);
                //Query data
                string basedata = GetSocketQueryContent(socketBaseData, baseDataJson);


                if (!string.IsNullOrEmpty(basedata))
                {
                    _deviceData.DeviceBaseData = JsonConvert.DeserializeObject<DeviceBaseInfo>(basedata);
                    // phoneNumber is overwritten with the serial number, replacing whatever value
                    // the device sent.
                    _deviceData.DeviceBaseData.phoneNumber = SerialNumber;
                    code = 0;
                }
                else
                {
                    code = -2;
                }
            }
            catch (Exception exception)
            {
                code = -4;
                LogMessager.WriteInfo("Query device info exception:" + exception.Message);
            }
            finally
            {
                SocketFactory.getInstence().CloseDisposeSocket(socketBaseData, SerialNumber);
            }


            //Get storage information
            Socket socketStorage = SocketFactory.getInstence().GetSocket(SerialNumber);
            // Storage is requested even when the base-data step failed, on a new socket because
            // the first one is already closed.
            try
            {
                //Set the command parameters
                string storageJson = CreateNoParamsJsonCommand(CommunicateCategory.DEVICE, EnumOperate.STORAGE);
                //Query data
                string storage = GetSocketQueryContent(socketStorage, storageJson);


                if (!string.IsNullOrEmpty(storage))
                {
                    _deviceData.DeviceStorage = JsonConvert.DeserializeObject<List<StorageModel>>(storage);
                }
            }
            catch (Exception exception)
            {
                LogMessager.WriteInfo("Query device info exception:" + exception.Message);
            }
            finally
            {
                SocketFactory.getInstence().CloseDisposeSocket(socketStorage, SerialNumber);
            }


            if (code != 0)
            {
                LogMessager.WriteInfo("Query device info failed, errorCode:" + code.ToString());
            }
            // code is an int, which is IConvertible, so T can be int or any type Convert reaches
            // from it, such as string ("-2").
            return (T)Convert.ChangeType(code, typeof(T));
        }


        public override string Export(string targetPath, object exportObject)
        {
            return "";
        }


        public override string Import(object importObject)
        {
            return "";
        }


        public override string Delete(object deleteObject)
        {
            return "";
        }


        public override void StopQuery()
        {
            // Query keeps its sockets in locals, so this object holds nothing to stop, and the
            // call throws.
            throw new NotSupportedException();
        }
    }
}
