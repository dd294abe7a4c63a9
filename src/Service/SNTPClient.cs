/*
 * Asks SNTP servers for the time over UDP and can set the Windows clock from the answer. Connect
 * tries each host in turn. For each host, AskTime sends a 48-byte client request, waits up to five
 * seconds for a server packet, and works out the clock offset from the two local times and the
 * server's receive and transmit timestamps. The first host that answers ends the loop. Socket,
 * timeout and format failures move on to the next host, and when every host fails a
 * TimeoutException wraps the last error.
 */
using System;
using System.ComponentModel;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace ObleBex.Service
{
    /// <summary>
    /// Asks time servers for the time over SNTP, and can set the system clock to it
    /// </summary>
    public class SNTPClient
    {
        private const int NtpPort = 123;
        private const int TimeoutMilliseconds = 5000;
        /// <summary>
        /// NTP timestamps count seconds from this instant, in UTC.
        /// </summary>
        private static readonly DateTime NtpEpoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly string[] _hosts;

        /// <param name="hosts">Time servers, asked in turn, each a host name with an optional ":port"</param>
        public SNTPClient(params string[] hosts)
        {
            // The array is kept as passed; with no hosts, Connect throws at once with a null inner
            // exception.
            _hosts = hosts;
        }

        /// <summary>
        /// Gets the time from the first server that answers, and sets the system clock to it when told so
        /// </summary>
        public async Task Connect(bool updateSystemTime)
        {
            Exception lastError = null;
            foreach (string host in _hosts)
            {
                DateTime serverTime;
                try
                {
                    serverTime = await AskTime(host);
                }
                catch (Exception ex) when (ex is SocketException || ex is TimeoutException || ex is FormatException)
                {
                    // Only these three exception types move on to the next host; any other
                    // exception, such as an OverflowException from a huge port number, leaves
                    // Connect at once.
                    lastError = ex;
                    continue;
                }

                if (updateSystemTime)
                {
                    SetSystemClock(serverTime);
                }
                // Returning here means the later hosts are never asked.
                return;
            }

            throw new TimeoutException("No time server answered", lastError);
        }

        private static async Task<DateTime> AskTime(string host)
        {
            string[] hostAndPort = host.Split(':');
            // "host:1234" gives port 1234, and a host with no colon uses 123. A non-numeric port
            // throws FormatException, which Connect treats as a failed host.
            int port = hostAndPort.Length > 1 ? int.Parse(hostAndPort[1]) : NtpPort;

            using (var client = new UdpClient())
            {
                client.Connect(hostAndPort[0], port);

                // LI = 0, version 3, mode 3 (client)
                var request = new byte[48];
                request[0] = 0x1B;
                // The local send time and the local receive time bracket the exchange; the offset
                // formula pairs them with the server's two timestamps.
                DateTime sent = DateTime.UtcNow;
                await client.SendAsync(request, request.Length);

                var receive = client.ReceiveAsync();
                // The receive is raced against a five-second delay. On timeout the pending receive
                // is abandoned, and the using block disposes the client as the exception leaves.
                if (await Task.WhenAny(receive, Task.Delay(TimeoutMilliseconds)) != receive)
                {
                    throw new TimeoutException("Time server " + host + " did not answer");
                }
                byte[] reply = (await receive).Buffer;
                DateTime received = DateTime.UtcNow;

                // mode 4 (server)
                if (reply.Length < 48 || (reply[0] & 0x07) != 4)
                {
                    // The mode is in the low three bits of the first byte. Rejecting a reply
                    // shorter than 48 bytes also keeps the timestamp reads at offsets 32 and 40
                    // inside the buffer.
                    throw new FormatException("Time server " + host + " sent no SNTP answer");
                }

                // The offset is ((server receive − sent) + (server transmit − received)) / 2, with
                // the server receive time at byte 32 and the server transmit time at byte 40. For
                // example, sent 10.000 s, server receive 10.600, server transmit 10.610 and
                // received 10.020 give (0.600 + 0.590) / 2 = 0.595 s. Halving the ticks truncates
                // below one tick.
                TimeSpan offset = TimeSpan.FromTicks(((ReadTimestamp(reply, 32) - sent) + (ReadTimestamp(reply, 40) - received)).Ticks / 2);
                // Adding the offset to the clock read now, rather than to the receive time, keeps
                // the result current despite the time spent since the reply arrived.
                return DateTime.UtcNow + offset;
            }
        }

        private static DateTime ReadTimestamp(byte[] data, int offset)
        {
            // Each timestamp is big-endian: four bytes of whole seconds, then four bytes of binary
            // fraction. For example, a fraction of 0x80000000 gives 0x80000000 × 10,000,000 >> 32
            // = 5,000,000 ticks, half a second. The product stays below 2^56, so the ulong cannot
            // overflow.
            ulong seconds = (ulong)data[offset] << 24 | (ulong)data[offset + 1] << 16 | (ulong)data[offset + 2] << 8 | data[offset + 3];
            ulong fraction = (ulong)data[offset + 4] << 24 | (ulong)data[offset + 5] << 16 | (ulong)data[offset + 6] << 8 | data[offset + 7];
            return NtpEpoch.AddSeconds(seconds).AddTicks((long)(fraction * TimeSpan.TicksPerSecond >> 32));
        }

        private static void SetSystemClock(DateTime utc)
        {
            // SetSystemTime takes UTC fields, so the value must already be UTC. Every part fits in
            // a short, and DayOfWeek numbers Sunday as 0, as the Windows field does.
            var time = new SystemTime
            {
                Year = (short)utc.Year,
                Month = (short)utc.Month,
                DayOfWeek = (short)utc.DayOfWeek,
                Day = (short)utc.Day,
                Hour = (short)utc.Hour,
                Minute = (short)utc.Minute,
                Second = (short)utc.Second,
                Milliseconds = (short)utc.Millisecond
            };

            // A false return means failure. The error code, kept because SetLastError is set,
            // becomes a Win32Exception. A process without the system-time privilege fails here.
            if (!SetSystemTime(ref time))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetSystemTime(ref SystemTime time);

        /// <summary>
        /// Eight shorts in sequential layout match the Windows SYSTEMTIME structure field for
        /// field, so this order must not change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SystemTime
        {
            public short Year;
            public short Month;
            public short DayOfWeek;
            public short Day;
            public short Hour;
            public short Minute;
            public short Second;
            public short Milliseconds;
        }
    }
}
