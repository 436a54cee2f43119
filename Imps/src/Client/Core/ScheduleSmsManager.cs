/*
 * Keeps the user's scheduled SMS list in step with the server and with local storage. Each Async
 * method builds an XML body, hands the request to ErrorHelper for send-error and timeout handling,
 * attaches a final-response handler, sends and returns. The caller's AsyncBizOperation travels as
 * the request context. Each handler later maps failure status codes to UI errors or updates
 * _scheduleSmsList, raises the update or delete event on the UI thread and saves locally. Creating
 * an SMS triggers a fetch of its details, and AsyncGetScheduleSmsBatch chains fetches batch by
 * batch until no stale entry remains.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using Imps.Client.Base;
using Imps.Common;
using Imps.Utils;
using Imps.Base.Sipc;
using Imps.Client.Resource;
using Imps.Client.Utils;

namespace Imps.Client.Core
{
    /// <summary>
    /// 定时发送短信，暂不用考虑并发的情形。
    /// 
    /// ----- 思考：-----
    /// 
    /// 1 定时短信的修改（除发送时间外）由界面做，我们通知界面后都要，界面做：
    ///   1.1 判断该定时短信是不是存在
    ///   1.2 界面之间的数据交换。
    /// </summary>
    public class ScheduleSmsManager
    {
        /// <summary>
        /// Error type this manager reports for a schedule-SMS request the server refuses.
        /// </summary>
        private static class ErrorType
        {
            /// <summary>
            /// Code attached to the operation-level error that the list and single-SMS handlers
            /// fire on any non-OK response, before the status-specific user error.
            /// </summary>
            public const int FuncLimited = ImpsErrorCode.General_LimitExceeded;
        }

        #region Variables
        User _user;
        /// <summary>
        /// Created once in the constructor and never reassigned in this class; every request and
        /// handler reads and updates this one list.
        /// </summary>
        ScheduleSmsList _scheduleSmsList;
        #endregion

        #region Constructors
        public ScheduleSmsManager(User user)
        {
            _user = user;
            _scheduleSmsList = new ScheduleSmsList(_user);
        }
        #endregion

        #region Properties
        public ScheduleSmsList ScheduleSmsList
        {
            get { return _scheduleSmsList; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// 当用户退出时要处理的
        /// </summary>
        public void Clear()
        {
            // Only the in-memory list is cleared here; nothing is written to local storage.
            _scheduleSmsList.Clear();
        }
        #endregion

        #region Local File Methods
        /// <summary>
        /// Replaces the stored schedule-SMS node with the current list serialized as XML. Failures
        /// are logged and never thrown to the caller.
        /// </summary>
        internal void SaveToLocal()
        {
            try
            {
                _user.PersistentManager.SaveScheduleSmses(delegate(XmlNode node)
                {
                    if (node.HasChildNodes)
                    {
                        // Old content is removed before the new XML is written in.
                        node.RemoveAll();
                    }
                    string xml;
                    using (StringWriter sw = new StringWriter())
                    {
                        using (XmlTextWriter writer = new XmlTextWriter(sw))
                        {
                            // No indentation, so the stored XML carries no extra whitespace text
                            // nodes.
                            writer.Formatting = Formatting.None;
                            _scheduleSmsList.WriteLocalXml(writer);
                            xml = sw.ToString();
                        }
                    }
                    // Assigning InnerXml parses the string, so the list writer must produce
                    // well-formed content.
                    node.InnerXml = xml;
                });
            }
            catch (Exception e)
            {
                ClientLogger.WriteException(e);
            }
        }
        /// <summary>
        /// Fills the list from the stored node. It passes true to LoadXml here, whereas the
        /// server-list handler passes false. Exceptions are logged, not thrown.
        /// </summary>
        internal void LoadFromLocal()
        {
            try
            {
                _user.PersistentManager.LoadScheduleSmses(delegate(XmlNode node)
                {
                    _scheduleSmsList.LoadXml(node, true);
                });
            }
            catch (Exception e)
            {
                ClientLogger.WriteException(e);
            }
        }
        #endregion

        #region Async methods that related with network
        #region Set Schedule Sms
        /// <summary>
        /// SSSetScheduleSms
        /// </summary>
        /// <param name="uris">接收定时短信的用户</param>
        /// <returns>是否成功发送请求</returns>
        public bool AsyncSetScheduleSms(DateTime sendTime, string message,
                                        IicUri[] uris, AsyncBizOperation op)
        {
            // Returns false without sending when there are no receivers or the message is empty. A
            // null array or null string would throw here instead.
            if (uris.Length == 0)
            {
                return false;
            }
            if (message.Length == 0)
            {
                return false;
            }
            // request
            SipRequest req = _user.CreateSipRequest("S");
            // The event header names the server operation; each request kind in this class uses
            // its own name.
            req.Message.AddHeader(new SipcEventHeader("SSSetScheduleSms"));
            req.Context = op;
            // The new SMS object is built now and parked on the operation, so the response handler
            // can give it the server's id and version and then add it to the list.
            ScheduleSms sms = new ScheduleSms(_scheduleSmsList, sendTime, uris, message);
            op.ContextForBiz = sms;
            StringWriter sw = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(sw, null, delegate(XmlWriter writer, object context)
            {
                writer.WriteStartElement("schedule-sms");
                // The send time is converted to UTC and formatted with a 24-hour clock, so the
                // server receives universal time whatever the local zone.
                writer.WriteAttributeString("send-time", sendTime.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"));
                writer.WriteStartElement("message");
                writer.WriteString(message);
                writer.WriteEndElement();
                writer.WriteStartElement("receivers");
                // One receiver element per URI, in array order.
                foreach (IicUri uri in uris)
                {
                    writer.WriteStartElement("receiver");
                    writer.WriteAttributeString("uri", uri.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            });
            req.Message.Body = sw.ToString();
            sw.Dispose();
            // Set up before the request is sent, so send failures and timeouts of this request go
            // through ErrorHelper.
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            req.FinalResponseReceived += finalResponseReceived_AsyncSetScheduleSms;
            _user.SendSipMessage(req);
            return true;
        }
        /// <summary>
        /// outSip有定义错误消息。
        /// 
        /// -- 400
        /// 486 sms-send-time
        ///     sms-daily-limit
        ///     sms-monthly-limit
        ///     sms-non-send-limit
        ///     receiver-num-limit
        ///     其他
        /// -- 500 Internal Server Error
        /// </summary>
        private void finalResponseReceived_AsyncSetScheduleSms(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse res = e.Response;
            // The operation comes back as the context set when the request was built.
            AsyncBizOperation op = (AsyncBizOperation)res.Request.Context;
            if (!res.IsOK)
            {
                LogHelper.LogReceivedSipMessage(res);
                // Each failure code ends in exactly one UI error raised through the user and
                // paired with the operation.
                int code = res.Message.StatusCode;
                switch (code)
                {
                    case 400:
                        _user.FireImpsErrorInUiThread(new ImpsErrorEventArgs(Imps.Client.Resource.StringTable.SchduleSms.Error400), op);
                        return;
                    case 486:
                        // For 486 the body holds an error element under the document element, and
                        // its reason attribute picks the message. For example, reason
                        // sms-daily-limit shows the daily-limit text. An unknown reason or a
                        // missing element falls back to the generic 486 text.
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(res.Message.Body);
                        XmlNode errorNode = xmlDoc.DocumentElement.SelectSingleNode("error");
                        if (errorNode != null)
                        {
                            String reason = XmlHelper.ReadXmlAttributeString(errorNode, "reason");
                            switch (reason)
                            {
                                case "sms-send-time":
                                    _user.FireImpsErrorInUiThread(new ImpsErrorEventArgs(Imps.Client.Resource.StringTable.SchduleSms.SetSms.Err_sms_send_time), op);
                                    break;
                                case "sms-daily-limit":
                                    _user.FireImpsErrorInUiThread(new ImpsErrorEventArgs(Imps.Client.Resource.StringTable.SchduleSms.SetSms.Err_sms_daily_limit), op);
                                    break;
                                case "sms-monthly-limit":
                                    _user.FireImpsErrorInUiThread(new ImpsErrorEventArgs(Imps.Client.Resource.StringTable.SchduleSms.SetSms.Err_sms_monthly_limit), op);
                                    break;
                                case "sms-non-send-limit":
                                    _user.FireImpsErrorInUiThread(new ImpsErrorEventArgs(Imps.Client.Resource.StringTable.SchduleSms.SetSms.Err_sms_non_send_limit), op);
                                    break;
                                case "receiver-num-limit":
                                    _user.FireImpsErrorInUiThread(new ImpsErrorEventArgs(Imps.Client.Resource.StringTable.SchduleSms.SetSms.Err_receiver_num_limit), op);
                                    break;
                                case "sms-send-time-range-out":
                                    _user.FireImpsErrorInUiThread(new ImpsErrorEventArgs(Imps.Client.Resource.StringTable.SchduleSms.SetSms.Err_sms_send_time_range_out), op);
                                    break;
                                default:
                                    _user.FireImpsErrorInUiThread(new ImpsErrorEventArgs(Imps.Client.Resource.StringTable.SchduleSms.SetSms.Error486), op);
                                    break;
                            }
                        }
                        else
                        {
                            _user.FireImpsErrorInUiThread(new ImpsErrorEventArgs(Imps.Client.Resource.StringTable.SchduleSms.SetSms.Error486), op);
                        }
                        return;
                    case 500:
                        _user.FireImpsErrorInUiThread(new ImpsErrorEventArgs(Imps.Client.Resource.StringTable.MsgSipRespInternalServerError), op);
                        return;
                    // Any other status, including other 4xx and 5xx codes, uses the default
                    // set-SMS message.
                    default:
                        _user.FireImpsErrorInUiThread(new ImpsErrorEventArgs(Imps.Client.Resource.StringTable.SchduleSms.SetSms.Err_Default), op);
                        break;
                }
                return;
            }
            // Success is reported before the body is parsed, so the caller hears of success even
            // if the body lacks the list or SMS node.
            op.FireSuccessedInUiThread(EventArgs.Empty);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(res.Message.Body);
            // Without a list node, or without an SMS node below it, the new SMS is never added to
            // the local list.
            XmlNode listNode = doc.DocumentElement.SelectSingleNode("schedule-sms-list");
            if (listNode == null)
            {
                return;
            }
            // set list version
            string version = XmlHelper.ReadXmlAttributeString(listNode, "version");
            XmlNode smsNode = listNode.SelectSingleNode("schedule-sms");
            if (smsNode == null)
            {
                return;
            }
            // The server-assigned version and id replace whatever the locally built object had.
            string smsVersion = XmlHelper.ReadXmlAttributeString(smsNode, "version");
            string id = XmlHelper.ReadXmlAttributeString(smsNode, "id");
            // 刷新该schedule sms对象，得到version
            ScheduleSms sms = (ScheduleSms)op.ContextForBiz;
            sms.Version = smsVersion;
            sms.Id = id;
            /////// 加载该schedule sms对象
            AsyncBizOperation op2 = new AsyncBizOperation();
            // The detail fetch uses its own operation, marked as error-handled, so the caller's
            // operation is not signalled a second time.
            op2.IsImpsErrorHandled = true;
            // The handler of this fetch looks the id up in the list and creates a fresh object if
            // none is found there yet.
            AsyncGetScheduleSms(new string[] { id }, op2);
            // 加入schedule sms list
            _scheduleSmsList.ScheduleSmses.Add(sms);
            // The list version comes from the response, so a later AsyncGetScheduleSmsList call
            // can send it.
            _scheduleSmsList.Version = version;
            // 保存到本地
            SaveToLocal();
        }
        #endregion

        #region Get Schedule Sms List
        /// <summary>
        /// 如果version为"0"的话，则会返回所有的信息。
        /// <see cref="ScheduleSmsList.SmsIds"/>
        /// 
		/// pageNo 可以为null，表示没有指定页数，这时服务器返回全部短信。
        /// </summary>
        /// <returns>是否成功发送请求</returns>
        public bool AsyncGetScheduleSmsList(string version, int? pageNo, AsyncBizOperation op)
        {
            // request
            SipRequest req = _user.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("SSGetScheduleSmsList"));
            req.Context = op;
            StringWriter sw = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(sw, null, delegate(XmlWriter writer, object context)
            {
                writer.WriteStartElement("schedule-sms-list");
                writer.WriteAttributeString("version", version);
                // page-no is written only when a page is given. For example, pageNo 2 writes
                // page-no 2, and null omits the attribute.
                if (pageNo.HasValue)
                {
                    writer.WriteAttributeString("page-no", pageNo.ToString());
                }
                writer.WriteEndElement();
            });
            req.Message.Body = sw.ToString();
            sw.Dispose();
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            req.FinalResponseReceived += finalResponseReceived_AsyncGetScheduleSmsList;
            _user.SendSipMessage(req);
            return true;
        }
        /// <summary>
        /// 该函数处理时候为工作线程。
        /// 
        /// XML内容例子：
        /// ScheduleSmsList.BODY
        /// </summary>
        private void finalResponseReceived_AsyncGetScheduleSmsList(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse res = e.Response;
            AsyncBizOperation op = (AsyncBizOperation)res.Request.Context;
            if (!res.IsOK)
            {
                LogHelper.LogReceivedSipMessage(res);
                if (op != null)
                {
                    // The operation is first told of a failure with empty text and the
                    // limit-exceeded code, whatever the status. The user-level error below then
                    // carries the status-specific text.
                    op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(string.Empty, ErrorType.FuncLimited));
                }
                int code = res.Message.StatusCode;
                switch (code)
                {
                    case 400:
                        _user.FireImpsErrorInUiThread(new ImpsErrorEventArgs(Imps.Client.Resource.StringTable.SchduleSms.Error400), op);
                        return;
                    case 404:
                        _user.FireImpsErrorInUiThread(new ImpsErrorEventArgs(Imps.Client.Resource.StringTable.SchduleSms.GetSmsList.Err_NotFound), op);
                        return;
                    case 500:
                        _user.FireImpsErrorInUiThread(new ImpsErrorEventArgs(Imps.Client.Resource.StringTable.SchduleSms.Error500), op);
                        return;
                    default:
                        _user.FireImpsErrorInUiThread(new ImpsErrorEventArgs(Imps.Client.Resource.StringTable.SchduleSms.GetSmsList.Err_Default), op);
                        break;
                }
                return;
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(res.Message.Body);
            // A missing list node ends the handler without firing success on the operation.
            XmlNode listNode = doc.DocumentElement.SelectSingleNode("schedule-sms-list");
            if (listNode == null)
            {
                return;
            }
            // load sub-list-node information
            _scheduleSmsList.LoadXml(listNode, false);
            // Success is fired only after the list has loaded the server data.
            if (op != null)
            {
                op.FireSuccessedInUiThread(EventArgs.Empty);
            }
        }
        #endregion

        #region Get Single Schedule Sms
        public bool AsyncGetScheduleSms(string[] ids, AsyncBizOperation op)
        {
            // When the list has a positive page size, more ids than that are refused: the
            // operation is told of success, nothing is sent and false is returned. For example,
            // page size 10 with 11 ids is refused, and a page size of 0 disables the check.
            if (_scheduleSmsList.PageSize > 0 && ids.Length > _scheduleSmsList.PageSize)
            {
                if (op != null)
                {
                    op.FireSuccessedInUiThread(EventArgs.Empty);
                }
                return false;
            }
            // request
            SipRequest req = _user.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("SSGetScheduleSms"));
            req.Context = op;
            StringWriter sw = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(sw, null, delegate(XmlWriter writer, object context)
            {
                writer.WriteStartElement("schedule-sms-list");
                foreach (string id in ids)
                {
                    writer.WriteStartElement("schedule-sms");
                    writer.WriteAttributeString("id", id);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            });
            req.Message.Body = sw.ToString();
            sw.Dispose();
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            req.FinalResponseReceived += finalResponseReceived_AsyncGetScheduleSms;
            _user.SendSipMessage(req);
            return true;
        }
        /// <summary>
        /// Merges the returned records into the list. It then requests receiver contact details,
        /// raises ScheduleSmsesUpdated with the returned ids, fires success and saves locally.
        /// </summary>
        private void finalResponseReceived_AsyncGetScheduleSms(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse res = e.Response;
            AsyncBizOperation op = (AsyncBizOperation)res.Request.Context;
            if (!res.IsOK)
            {
                LogHelper.LogReceivedSipMessage(res);
                if (op != null)
                {
                    // As in the list handler, a code-only operation error precedes the
                    // status-specific user error.
                    op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(string.Empty, ErrorType.FuncLimited));
                }
                int code = res.Message.StatusCode;
                switch (code)
                {
                    case 400:
                        _user.FireImpsErrorInUiThread(new ImpsErrorEventArgs(Imps.Client.Resource.StringTable.SchduleSms.Error400), op);
                        return;
                    case 500:
                        _user.FireImpsErrorInUiThread(new ImpsErrorEventArgs(Imps.Client.Resource.StringTable.SchduleSms.Error500), op);
                        return;
                    default:
                        _user.FireImpsErrorInUiThread(new ImpsErrorEventArgs(Imps.Client.Resource.StringTable.SchduleSms.SetSms.Err_Default), op);
                        break;
                }
                return;
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(res.Message.Body);
            XmlNode listNode = doc.DocumentElement.SelectSingleNode("schedule-sms-list");
            if (listNode == null)
            {
                return;
            }
            XmlNodeList nodes = listNode.SelectNodes("schedule-sms");
            // An empty result ends the handler without firing success or the update event.
            if (nodes == null || nodes.Count == 0)
            {
                return;
            }
            ArrayList ids = new ArrayList();
            foreach (XmlNode node in nodes)
            {
                string id = XmlHelper.ReadXmlAttributeString(node, "id");
                // Looked up by id. Ids the list does not yet hold get a new object with an empty
                // first argument, which LoadXml then fills from the node.
                ScheduleSms sms = _scheduleSmsList.ScheduleSmses[id];
                if (sms == null)
                {
                    sms = new ScheduleSms(_scheduleSmsList, string.Empty, id);
                    _scheduleSmsList.ScheduleSmses.Add(sms);
                }
                sms.LoadXml(node);
                ids.Add(id);
            }
            // Sorted once after all records are merged, not after each insert.
            _scheduleSmsList.ScheduleSmses.InnerDoSort();
            // 获取这些短信的接收者信息，组合信息，发送综合事件。
            AsyncBizOperation op2 = new AsyncBizOperation();
            // Receiver contacts across the whole list, not only these records, are requested with
            // the nickname and name fields. This fetch has its own operation and is not awaited.
            _user.ContactList.AsyncGetContactsInfoBatchAll(_scheduleSmsList.AllReceiverContacts,
                op2, new string[] { "nickname", "name" });
            // The event carries the ids in response order, including any just created.
            ScheduleSmsesUpdateEventArgs args = new ScheduleSmsesUpdateEventArgs((string[])(ids.ToArray(typeof(string))));
            FuncDispatcher.InvokeEventHandlerInUiThread(this, ScheduleSmsesUpdated, args);
            if (op != null)
            {
                op.FireSuccessedInUiThread(EventArgs.Empty);
            }
            SaveToLocal();
        }
        #endregion

        #region Delete Multi Schedule Sms
         /// <returns>是否成功发送请求</returns>
         public bool AsyncDeleteScheduleSms(string[] ids, AsyncBizOperation op)
         {
             // An empty id array sends nothing and returns false.
             if (ids.Length == 0)
             {
                 return false;
             }
             // request
             SipRequest req = _user.CreateSipRequest("S");
             req.Message.AddHeader(new SipcEventHeader("SSDeleteScheduleSms"));
             req.Context = op;
             StringWriter sw = new StringWriter();
             XmlHelper.CreateXmlWriterForSipRequest(sw, null, delegate(XmlWriter writer, object context)
             {
                 writer.WriteStartElement("schedule-sms-list");
                 foreach (string id in ids)
                 {
                     writer.WriteStartElement("schedule-sms");
                     writer.WriteAttributeString("id", id);
                     writer.WriteEndElement();
                 }
                 writer.WriteEndElement();
             });
             req.Message.Body = sw.ToString();
             sw.Dispose();
             ErrorHelper.HandleSendRequestErrorAndTimeout(req);
             req.FinalResponseReceived += finalResponseReceived_AsyncDeleteScheduleSms;
             _user.SendSipMessage(req);
             return true;
         }
        /// <summary>
         /// 删除短信后返回的信息应该没有意义，因为没有被删除的帐号信息。
         /// </summary>
         private void finalResponseReceived_AsyncDeleteScheduleSms(object sender, SipResponseReceivedEventArgs e)
         {
             SipResponse res = e.Response;
             AsyncBizOperation op = (AsyncBizOperation)res.Request.Context;
             if (!res.IsOK)
             {
                 LogHelper.LogReceivedSipMessage(res);
                 // Each status maps to its own delete message. Unlike the list and single-SMS
                 // handlers, no operation-level error is fired first.
                 switch (res.Message.StatusCode)
                 {
                     case 400:
                         _user.FireImpsErrorInUiThread(new ImpsErrorEventArgs(Imps.Client.Resource.StringTable.SchduleSms.DeleteSms.Err_400), op);
                         break;
                     case 404:
                         _user.FireImpsErrorInUiThread(new ImpsErrorEventArgs(Imps.Client.Resource.StringTable.SchduleSms.DeleteSms.Err_404), op);
                         break;
                     case 409:
                         _user.FireImpsErrorInUiThread(new ImpsErrorEventArgs(Imps.Client.Resource.StringTable.SchduleSms.DeleteSms.Err_409), op);
                         break;
                     case 500:
                         _user.FireImpsErrorInUiThread(new ImpsErrorEventArgs(Imps.Client.Resource.StringTable.SchduleSms.DeleteSms.Err_500), op);
                         break;
                     default:
                         _user.FireImpsErrorInUiThread(new ImpsErrorEventArgs(Imps.Client.Resource.StringTable.SchduleSms.DeleteSms.Err_Default), op);
                         break;
                 }
                 return;
             }
             XmlDocument doc = new XmlDocument();
             doc.LoadXml(res.Message.Body);
             XmlNode listNode = doc.DocumentElement.SelectSingleNode("schedule-sms-list");
             if (listNode == null)
             {
                 return;
             }
             // The list version is updated before the entries are checked, so it changes even when
             // the response lists no SMS.
             string version = XmlHelper.ReadXmlAttributeString(listNode, "version");
             _scheduleSmsList.Version = version;
             XmlNodeList nodes = listNode.SelectNodes("schedule-sms");
             if (nodes == null || nodes.Count == 0)
             {
                 return;
             }
             ArrayList ids = new ArrayList();
             foreach (XmlNode node in nodes)
             {
                 string id = XmlHelper.ReadXmlAttributeString(node, "id");
                 ScheduleSms sms = _scheduleSmsList.ScheduleSmses[id];
                 // Ids unknown locally are skipped for removal but still reported in the deleted
                 // event.
                 if (sms != null)
                 {
                     _scheduleSmsList.ScheduleSmses.Remove(sms);
                 }
                 ids.Add(id);
             }
             ScheduleSmsesDeletedEventArgs args = new ScheduleSmsesDeletedEventArgs((string[])ids.ToArray(typeof(string)));
             FuncDispatcher.InvokeEventHandlerInUiThread(this, ScheduleSmsesDeleted, args);
             SaveToLocal();
         }
        #endregion
        #region Batch Get Schedule Sms List
        /// <summary>
        /// 一次获取多少定时短信
        /// </summary>
        public bool AsyncGetScheduleSmsBatch(AsyncBizOperation op)
        {
            // Any exception while collecting ids or sending is logged and returned as false, and
            // the caller's operation is then not signalled.
            try
            {
                // An empty list counts as finished at once.
                if (_scheduleSmsList.ScheduleSmses.Count == 0)
                {
                    if (op != null)
                    {
                        op.FireSuccessedInUiThread(EventArgs.Empty);
                    }
                    return true;
                }
                ArrayList ids = new ArrayList();
                // The collection is locked while scanning, so code taking the same lock cannot
                // change it mid-enumeration.
                lock (_scheduleSmsList.ScheduleSmses.SyncRoot)
                {
                    foreach (ScheduleSms sms in _scheduleSmsList.ScheduleSmses)
                    {
                        // Picks entries whose version differs from the newer one and that were not
                        // picked before. Marking them here keeps later passes from picking them
                        // again.
                        if (sms.Version != sms.NewVersion && !sms.BeenGetInfo)
                        {
                            ids.Add(sms.Id);
                            sms.BeenGetInfo = true;
                        }
                        // Stops at the page size, or at one id when the page size is zero or
                        // negative. For example, page size 20 gives batches of at most 20, which
                        // also stays within the size check in AsyncGetScheduleSms.
                        if (ids.Count >= Math.Max(_scheduleSmsList.PageSize, 1))
                        {
                            break;
                        }
                    }
                }
                // Nothing is left to fetch, so the chain ends and the caller's operation is told
                // of success.
                if (ids.Count == 0)
                {
                    if (op != null)
                    {
                        op.FireSuccessedInUiThread(EventArgs.Empty);
                    }
                    return true;
                }
                // Both outcomes of a batch start the next pass while the user is logged on, so
                // batches repeat until no entry qualifies. After logout the chain stops and the
                // caller's operation is not signalled.
                AsyncBizOperation op2 = new AsyncBizOperation();
                // 当出错时候，尝试重试一次。
                op2.ImpsError += delegate(object sender, ImpsErrorEventArgs e)
                {
                    if (_user.Status == UserAccountStatus.Logon)
                    {
                        AsyncGetScheduleSmsBatch(op);
                    }
                };
                op2.Successed += delegate
                {
                    if (_user.Status == UserAccountStatus.Logon)
                    {
                        AsyncGetScheduleSmsBatch(op);
                    }
                };
                AsyncGetScheduleSms((string[])ids.ToArray(typeof(string)), op2);
                return true;
            }
            catch (Exception e)
            {
                // Logged only; the caller sees false.
                ClientLogger.WriteException(e);
                return false;
            }
        }
        #endregion
        #endregion

        #region Events
        /// <summary>
        /// 获取或刷新若干个定时短信对象的信息后触发的事件
        /// </summary>
        public event EventHandler<ScheduleSmsesUpdateEventArgs> ScheduleSmsesUpdated;
        /// <summary>
        /// 定时短信对象删除后触发的事件
        /// </summary>
        public event EventHandler<ScheduleSmsesDeletedEventArgs> ScheduleSmsesDeleted;
        #endregion
    }
}
