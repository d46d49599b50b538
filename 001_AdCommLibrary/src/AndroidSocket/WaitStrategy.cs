using System.Net.Sockets;
using System.Threading;

namespace AdCommLibrary.AndroidSocket
{
    public sealed class WaitStrategy
    {
        public static int threadSleepTime(int millSeconds, int threadSingleSleepMillSecond, out int threadSleepLastMillSeconds)
        {
            var threadReceViveLoopTimes = 0;
            threadSleepLastMillSeconds = 0;
            if (millSeconds <= 0)
            {
                millSeconds = 0;
                threadSingleSleepMillSecond = 100;
            }
          
            if (threadSingleSleepMillSecond > 0)
            {
                threadReceViveLoopTimes = millSeconds / threadSingleSleepMillSecond;
                threadSleepLastMillSeconds = millSeconds % threadSingleSleepMillSecond;
            }

            return threadReceViveLoopTimes;
        }

        public static int waitThreadSleep(int threadLoopsTimes, int threadSingleSleepMillSecond, int threadSleepLastMillSeconds, Socket client)
        {
            var available = 0;

            if (threadSingleSleepMillSecond <= 0)
            {
                return available;
            }

            if (threadLoopsTimes == 0)
            {
                Thread.Sleep(threadSingleSleepMillSecond);
                available = client.Available;
            }
            else
            {
                for (int i = 0; i < threadLoopsTimes; i++)
                {
                    if (client == null || !client.Connected)
                    {
                        break;
                    }
                    Thread.Sleep(threadSingleSleepMillSecond);
                    available = client.Available;
                    if (available > 0)
                    {
                        break;
                    }
                }
                if (threadSleepLastMillSeconds > 0)
                {
                    Thread.Sleep(threadSleepLastMillSeconds);
                    available = client.Available;
                }
            }
            return available;
        }

        public static int waitThreadDefaultSleep(Socket client)
        {
            var available = 0;
            for (int i = 0; i < 200; i++)
            {
                if (client == null || !client.Connected)
                {
                    return available;
                }
                Thread.Sleep(10);
                available = client.Available;
                if (available > 0)
                {
                    return available;
                }
            }

            return available;
        }
    }
}
