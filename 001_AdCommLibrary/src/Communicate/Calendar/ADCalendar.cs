using AdCommLibrary.AndroidSocket.MutilConnect;
using AdCommLibrary.Enum;
using AdCommLibrary.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using ToolsHelper.SysLog;

namespace AdCommLibrary.Communicate.Calendar
{
    /// <summary>
    /// 日历管理
    /// </summary>
    public class ADCalendar : BaseCommunicate
    {
        private Socket socketQuery;
        private Socket socketExport;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="serialNumber">手机序列号</param>
        public ADCalendar(string serialNumber) : base(serialNumber) { }

        /// <summary>
        /// 查询日历
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public override T Query<T>() 
        {
            // An empty serial number returns default(T) without opening a socket.
            if(string.IsNullOrEmpty(this.SerialNumber))return default(T);

            List<CalendarDataModel> calendarList = null;
            try
            {
                // The socket goes in a field so StopQuery can close it from another thread while
                // the query blocks.
                socketQuery = SocketFactory.getInstence().GetSocket(SerialNumber);

                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("tableName", "calendar");
                string operate = this.CreateNoParamsJsonCommand(CommunicateCategory.CALENDAR, EnumOperate.QUERY, param);
                string resultStr = this.GetSocketQueryContent(socketQuery, operate);
                // "0003" is a reply that carries no data, so it is not parsed as JSON.
                if (!string.IsNullOrEmpty(resultStr) && resultStr != "0003")
                {
                    calendarList = JsonConvert.DeserializeObject<List<CalendarDataModel>>(resultStr);
                    // Events are fetched only when at least one calendar came back, on the same
                    // socket as the calendar query.
                    if (calendarList != null && calendarList.Count > 0)
                    {
                        param.Clear();
                        param.Add("tableName", "event");
                        operate = this.CreateNoParamsJsonCommand(CommunicateCategory.CALENDAR, EnumOperate.QUERY, param);
                        resultStr = this.GetSocketQueryContent(socketQuery, operate);
                        if (!string.IsNullOrEmpty(resultStr) && resultStr != "0003")
                        {
                            List<CalendarEventModel> eventList = JsonConvert.DeserializeObject<List<CalendarEventModel>>(resultStr);
                            if (eventList != null && eventList.Count > 0)
                            {
                                // Each calendar gets the events whose calendarId matches its id; a
                                // calendar with no match gets an empty list.
                                foreach (CalendarDataModel calendar in calendarList)
                                    calendar.calendarEventList = eventList.FindAll(c => c.calendarId == calendar.id);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Query calendar exception:" + ex.Message);
            }
            finally { SocketFactory.getInstence().CloseDisposeSocket(socketQuery,this.SerialNumber); }
            // On any failure calendarList stays null, so the caller gets null rather than an
            // exception.
            return (T)Convert.ChangeType(calendarList, typeof(T));
        }

        /// <summary>
        /// 导出日历
        /// </summary>
        /// <param name="targetPath"></param>
        /// <param name="exportObject"></param>
        /// <returns></returns>
        public override string Export(string targetPath, object exportObject) { return ""; }
     
        /// <summary>
        /// 导入日历
        /// </summary>
        /// <param name="importObject"></param>
        /// <returns></returns>
        public override string Import(object importObject)
        {
            List<CalendarEventModel> eventList = null;
            if(importObject is List<CalendarEventModel>)
                eventList = importObject as List<CalendarEventModel>;

            string result = "";
            // The socket is taken before the try, so a failure here escapes this method without
            // the "0001" result.
            socketExport = SocketFactory.getInstence().GetSocket(this.SerialNumber);
            try
            {
                int failCount = 0;
                Dictionary<string, string> param = new Dictionary<string, string>();
                foreach(CalendarEventModel calendarEvent in eventList)
                {
                     // IsSkip ends the loop early; items not yet sent count neither as success nor
                     // as failure.
                     if (IsSkip) break;
                     CheckSuspendThread();
                     OnSingleTransferItemEvent(calendarEvent.title);

                     // Keys are added fresh each pass, so the Clear at the end of the loop is
                     // needed or the second item throws on a duplicate key.
                     param.Add("dtstart", calendarEvent.dtstart.ToString());
                     param.Add("dtend", calendarEvent.dtend.ToString());
                     param.Add("title", calendarEvent.title);
                     param.Add("description", calendarEvent.description);
                     param.Add("calendarid", calendarEvent.calendarId);
                     string operate = this.CreateNoParamsJsonCommand(CommunicateCategory.CALENDAR, EnumOperate.IMPORT, param);
                     string resultStr = this.GetSocketQueryContent(socketExport, operate);
                     if (resultStr != "0000")
                     {
                         OnSingleTransferSuccessEvent(false, 0, 1);
                         failCount++;
                     }
                     else
                         OnSingleTransferSuccessEvent(true, 1, 1);

                     param.Clear();
                }
                // A partial failure still starts with "0000", followed by the failed count, e.g.
                // "0000|FAILED:2" when two of five events were rejected.
                if (failCount > 0)  result = "0000|FAILED:" + failCount;
                else  result = "0000";
            }
            catch (Exception ex)
            {
                result = "0001";
                LogMessager.WriteInfo("Insert calendar exception:" + ex.Message);
            }
            finally { SocketFactory.getInstence().CloseDisposeSocket(socketExport,this.SerialNumber); }
            return result;
        }

        /// <summary>
        /// 删除日历
        /// </summary>
        /// <param name="deleteObject"></param>
        /// <returns></returns>
        public override string Delete(object deleteObject)
        {
            // A wrong type returns "0001" and an empty list returns "0002", both before any socket
            // is opened.
            if (!(deleteObject is List<CalendarEventModel>)) return "0001";
            List<CalendarEventModel> eventList = deleteObject as List<CalendarEventModel>;
            if (eventList == null || eventList.Count == 0) return "0002";

            Socket socketDelete = null;
            try
            {
                socketDelete = SocketFactory.getInstence().GetSocket(SerialNumber);

                Dictionary<string, string> param = new Dictionary<string, string>();
                foreach (CalendarEventModel calendarEvent in eventList)
                {
                    param.Clear();
                    // The event id is sent under the key "contactID"; the reply to each delete is
                    // not checked.
                    param.Add("contactID", calendarEvent.id);
                    string operate = this.CreateNoParamsJsonCommand(CommunicateCategory.CALENDAR, EnumOperate.DELETE, param);
                    string resultStr = this.GetSocketQueryContent(socketDelete, operate);
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Delete contact exception:" + ex.Message);
            }
            finally { SocketFactory.getInstence().CloseDisposeSocket(socketDelete,this.SerialNumber); }
            // "0000" is returned even when a delete threw partway through the list.
            return "0000";
        }

        public override void StopQuery()
        {
            // StopQuery closes whichever sockets are still held so a blocked call in another
            // thread can end.
            if (socketQuery != null)  
            {
                SocketFactory.getInstence().CloseDisposeSocket(socketQuery,SerialNumber);
                socketQuery.Dispose();
                socketQuery = null;
            }
            if (socketExport != null)
            {
                SocketFactory.getInstence().CloseDisposeSocket(socketExport, SerialNumber);
                socketExport.Dispose();
                socketExport = null;
            }
        }
    }
}
