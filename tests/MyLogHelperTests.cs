/*
 * Checks MyLogHelper's background writer from the outside by writing one message and polling for
 * the file it should produce. The tests cover the per-type hour files, the MyLogDebug switch for
 * Debug messages, pausing through MyTaskControlHelper.ResetEvent and stopping through TokenSource.
 * Tests that change shared static settings restore them in finally.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace ZalbeNo.Common.Tests
{
    /// <summary>
    /// 日志写入是异步的：有界轮询文件。每条消息用自己的 path，一条一个文件，读文件不会挡住写入线程
    /// </summary>
    public class MyLogHelperTests
    {
        /// <summary>
        /// 写一条消息，path 与内容都是新的 Guid
        /// </summary>
        static string Write(EnumLogMsgTypeEnum type)
        {
            // The same GUID serves as both path and message, so the file location is unique and
            // its content can be searched for that text.
            string path = Guid.NewGuid().ToString("N");
            MyLogHelper.WriteMsg(new LogInfoMo() { message = path, msgType = type, path = path });
            return path;
        }

        /// <summary>
        /// 在 log\path\yyyy\yyyyMM\yyyyMMdd\类型yyyyMMddHH.txt 里等这条消息（MONO_IOMAP=all 映射反斜杠）
        /// </summary>
        static bool Written(string path, EnumLogMsgTypeEnum type, int waitMs = 5000)
        {
            // The file is checked every 50 ms, so the default 5000 ms gives up to 101 checks. A
            // wait of 0 still makes one check followed by one 50 ms sleep.
            for (int waited = 0; waited <= waitMs; waited += 50)
            {
                // type concatenates as its enum name, for example Info, which becomes the file
                // name prefix before the hour stamp.
                string file = AppDomain.CurrentDomain.BaseDirectory + "log\\" + path + "\\" + DateTime.Now.ToString("yyyy") + "\\" + DateTime.Now.ToString("yyyyMM")
                    + "\\" + DateTime.Now.ToString("yyyyMMdd") + "\\" + type + DateTime.Now.ToString("yyyyMMddHH") + ".txt";
                try
                {
                    if (File.Exists(file) && File.ReadAllText(file).Contains(path))
                    {
                        return true;
                    }
                }
                catch (IOException)
                {
                    // 写入线程还开着文件
                }
                Thread.Sleep(50);
            }
            return false;
        }

        [Fact]
        public void WriteMsg_InfoAndErrorLandInTheirHourFiles()
        {
            Assert.True(Written(Write(EnumLogMsgTypeEnum.Info), EnumLogMsgTypeEnum.Info));
            Assert.True(Written(Write(EnumLogMsgTypeEnum.Error), EnumLogMsgTypeEnum.Error));
        }

        [Fact]
        public void WriteMsg_DebugOnlyWhileMyLogDebugIsOne()
        {
            string setting = MyLogHelper.MyLogDebug;
            try
            {
                MyLogHelper.MyLogDebug = "0";
                string dropped = Write(EnumLogMsgTypeEnum.Debug);
                MyLogHelper.MyLogDebug = "1";
                string kept = Write(EnumLogMsgTypeEnum.Debug);

                // 调试队列先进先出：后一条写出时，前一条若曾入队早已写出
                Assert.True(Written(kept, EnumLogMsgTypeEnum.Debug));
                // This runs only after kept has appeared, so one check is enough.
                Assert.False(Written(dropped, EnumLogMsgTypeEnum.Debug, 0));
            }
            finally
            {
                MyLogHelper.MyLogDebug = setting;
            }
        }

        [Fact]
        public void ResetEvent_HoldsTheWriterUntilSet()
        {
            // Waiting for one message first shows the writer is running before it is paused.
            Written(Write(EnumLogMsgTypeEnum.Info), EnumLogMsgTypeEnum.Info);
            MyTaskControlHelper.ResetEvent.Reset();
            try
            {
                // 让写入循环走到 WaitOne 停住
                Thread.Sleep(100);
                string held = Write(EnumLogMsgTypeEnum.Info);
                // 500 ms without the file shows the writer is held. Set then releases it, and the
                // same message must appear.
                Assert.False(Written(held, EnumLogMsgTypeEnum.Info, 500));

                MyTaskControlHelper.ResetEvent.Set();
                Assert.True(Written(held, EnumLogMsgTypeEnum.Info));
            }
            finally
            {
                // Set runs again in finally so a failed assertion never leaves the writer paused
                // for the other tests.
                MyTaskControlHelper.ResetEvent.Set();
            }
        }

        [Fact]
        public void TokenSource_StopsTheWriterForGood()
        {
            // 取消对整个进程生效，所以在另一个应用程序域里取消
            AppDomain domain = AppDomain.CreateDomain("LogStop", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(StopWriter);
                // before must be true and after false, meaning a message written after Cancel does
                // not appear within 500 ms.
                Assert.True((bool)domain.GetData("before"));
                Assert.False((bool)domain.GetData("after"));
            }
            finally
            {
                // Statics belong to each application domain, so the cancelled TokenSource goes
                // away with the unloaded domain.
                AppDomain.Unload(domain);
            }
        }

        static void StopWriter()
        {
            AppDomain.CurrentDomain.SetData("before", Written(Write(EnumLogMsgTypeEnum.Info), EnumLogMsgTypeEnum.Info));
            MyTaskControlHelper.TokenSource.Cancel();
            // The pause gives the writer time to see the cancellation before the second message is
            // queued.
            Thread.Sleep(100);
            AppDomain.CurrentDomain.SetData("after", Written(Write(EnumLogMsgTypeEnum.Info), EnumLogMsgTypeEnum.Info, 500));
        }
    }
}
