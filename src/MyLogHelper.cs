/*
 * Buffers log messages in three in-memory queues and writes them to hourly text files from one
 * background loop. WriteMsg sorts each message by type into the info, error or debug queue,
 * dropping debug ones unless the MyLogDebug setting is "1", and then makes sure the writer loop is
 * running. The loop is started once and kept in logTask; on each pass it takes at most one message
 * from each queue and hands it to WriteFire, which appends it to a file under the application's
 * log folder. Exceptions are turned into new messages on the error queue rather than thrown to
 * callers.
 */
using System;
using System.Configuration;
using System.IO;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

using System.Threading.Tasks;

namespace ZalbeNo.Common
{
    /// <summary>
    /// 日志帮助类
    /// 日志只写本地一份文件 从写入本地文件队列里面
    /// </summary>
    public class MyLogHelper
    {
        /// <summary>
        /// Read once, when the class is first used; a missing key becomes "", which turns debug
        /// logging off. As a public static field it can be changed at run time and then governs
        /// every later Debug message.
        /// </summary>
        public static string MyLogDebug = ConfigurationManager.AppSettings["MyLogDebug"] ?? "";
        #region 队列管理

        /// <summary>
        /// 消息普通队列
        /// </summary>
        static ConcurrentQueue<LogInfoMo> infoMsgQueue = new ConcurrentQueue<LogInfoMo>();

        /// <summary>
        /// 消息调试队列
        /// </summary>
        static ConcurrentQueue<LogInfoMo> debugMsgQueue = new ConcurrentQueue<LogInfoMo>();

        /// <summary>
        /// 消息错误队列
        /// </summary>
        static ConcurrentQueue<LogInfoMo> errorMsgQueue = new ConcurrentQueue<LogInfoMo>();
        #endregion

        #region 写入队列

        /// <summary>
        /// 写入消息
        /// </summary>
        /// <param name="infoObj"></param>
        public static void WriteMsg(LogInfoMo infoObj)
        {
            try
            {
                if (infoObj != null)
                {
                    // A msgType matching none of these cases queues nothing, but still reaches
                    // WriteExecute.
                    switch (infoObj.msgType)
                    {
                        case EnumLogMsgTypeEnum.Info:
                            infoMsgQueue.Enqueue(infoObj);
                            break;
                        case EnumLogMsgTypeEnum.Debug:
                            // Exact string comparison, so only "1" enables debug; a dropped debug
                            // message still starts the writer below.
                            if (MyLogDebug == "1")
                            {
                                debugMsgQueue.Enqueue(infoObj);
                            }
                            break;
                        case EnumLogMsgTypeEnum.Error:
                            errorMsgQueue.Enqueue(infoObj);
                            break;
                    }
                     
                    // Every accepted message calls this; only the first call starts the writer
                    // task, later ones return because logTask is already set. WriteExecute runs
                    // for one thread at a time, so threads that log at once start one writer.
                    WriteExecute();
                }
            }
            catch (Exception ex)
            {
                // Reached only if queueing throws. The message text is replaced with the exception
                // text and put on the error queue, but its msgType is unchanged, so WriteFire
                // still files it under its original type.
                infoObj.message = "队列异常：" + ex?.ToString();
                errorMsgQueue.Enqueue(infoObj);
            }
        }
        #endregion

        #region 写入执行

        /// <summary>
        /// 执行储存
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static void WriteExecute()
        {
            try
            {
                if (logTask == null) //当前任务为空
                {
                    // StartNew with an async lambda returns as soon as the lambda first awaits.
                    // logTask holds that returned task and is never cleared, so this branch runs
                    // only once.
                    logTask = Task.Factory.StartNew(async () =>
                    {
                        while (true)
                        {
                            //等待继续
                            if (MyTaskControlHelper.TokenSource.IsCancellationRequested)
                            {
                                // Cancellation is checked only at the top of each pass; once it is
                                // seen the loop ends and nothing further is written.
                                return;
                            }
                            // Blocks until the shared event lets it through, so the event, set and
                            // reset elsewhere, can pause and resume writing between passes.
                            MyTaskControlHelper.ResetEvent.WaitOne();//等待
                            // Awaiting the short delay releases the thread between passes, so a
                            // loop over empty queues does not hold it continuously.
                            await Task.Delay(1);

                            try
                            {
                                // Each pass writes at most one message per queue, in the order
                                // info, error, debug. A pass therefore appends up to three lines,
                                // and a busy queue cannot hold back the other two.
                                if (infoMsgQueue.TryDequeue(out LogInfoMo infoObj))
                                {
                                    WriteFire(infoObj);
                                }
                            }
                            catch (Exception ex)
                            {
                                var message = "普通信息队列处理异常：" + ex?.ToString();
                                errorMsgQueue.Enqueue(new LogInfoMo() { message = message, msgType = EnumLogMsgTypeEnum.Error });
                            }
                            try
                            {
                                if (errorMsgQueue.TryDequeue(out LogInfoMo infoObj))
                                {
                                    WriteFire(infoObj);
                                }
                            }
                            catch (Exception ex)
                            {
                                var message = "错误信息队列处理异常：" + ex?.ToString();
                                errorMsgQueue.Enqueue(new LogInfoMo() { message = message, msgType = EnumLogMsgTypeEnum.Error });
                            }
                            try
                            {
                                if (debugMsgQueue.TryDequeue(out LogInfoMo infoObj))
                                {
                                    WriteFire(infoObj);
                                }
                            }
                            catch (Exception ex)
                            {
                                var message = "调试信息队列处理异常：" + ex?.ToString();
                                errorMsgQueue.Enqueue(new LogInfoMo() { message = message, msgType = EnumLogMsgTypeEnum.Error });
                            }
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                var message = "文件队列处理异常：" + ex?.ToString();
                errorMsgQueue.Enqueue(new LogInfoMo() { message = message, msgType = EnumLogMsgTypeEnum.Error });
            }
        }

        /// <summary>
        /// 服务任务
        /// </summary>
        private static Task logTask;
        #endregion

        #region 写入日志
        private static void WriteFire(LogInfoMo infoObj)
        {
            try
            {
                string path = AppDomain.CurrentDomain.BaseDirectory + "log\\";
                // For example, a message with path "orders" goes to
                // log\orders\<yyyy>\<yyyyMM>\<yyyyMMdd>\ under the application base directory;
                // with no path that subfolder is left out.
                path += (string.IsNullOrEmpty(infoObj.path) ? "" : infoObj.path + "\\") + DateTime.Now.Year.ToString() + "\\" + DateTime.Now.ToString("yyyyMM") + "\\" + DateTime.Now.ToString("yyyyMMdd") + "\\";
                //创建地址
                if (!Directory.Exists(path))
                {
                    // Creates every missing level of the dated folder chain in one call.
                    Directory.CreateDirectory(path);
                }
                // One file per message type and hour, named like Error followed by the yyyyMMddHH
                // stamp and .txt. Append mode creates the file if needed and keeps earlier lines
                // across calls and restarts.
                string filePath = path + infoObj.msgType.ToString() + DateTime.Now.ToString("yyyyMMddHH") + ".txt";
                // 写入日志
                using (FileStream fs = new FileStream(filePath, FileMode.Append, FileAccess.Write))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        // Each line is the local time in the current culture's default format, a
                        // tab, then the message text.
                        string content = DateTime.Now.ToString() + "\t" + infoObj.message;
                        sw.WriteLine(content);
                    }
                }

            }
            catch (Exception ex)
            {
                // Failures are queued rather than thrown, so a failed write shows up later as an
                // entry in an Error file.
                var message = DateTime.Now.ToString() + "\t 文件写入异常：" + ex?.ToString();
                errorMsgQueue.Enqueue(new LogInfoMo() { message = message, msgType = EnumLogMsgTypeEnum.Error });
            }
        }
        #endregion

    }

    /// <summary>
    /// 日志信息
    /// </summary>
    public class LogInfoMo
    {
        /// <summary>
        /// 日志存储路径
        /// </summary>
        public string path { get; set; }
        /// <summary>
        /// 日志内容
        /// </summary>
        public string message { get; set; }
        /// <summary>
        /// 消息类型
        /// </summary>
        public EnumLogMsgTypeEnum msgType { get; set; }
    }
}
