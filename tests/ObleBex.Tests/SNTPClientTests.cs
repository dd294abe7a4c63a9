using ObleBex.Service;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace ObleBex.Tests
{
    public class SNTPClientTests
    {
        [Fact]
        public async Task Asks_the_servers_in_turn_until_one_answers_in_SNTP()
        {
            using (var silent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var timeServer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // 0x1C is version 3 in mode 4, which is a server reply.
                var request = Answer(timeServer, 0x1C);

                await new SNTPClient(Host(silent), Host(timeServer)).Connect(false);

                // The low three bits of the request's first byte hold the mode; 3 means a client
                // request.
                Assert.Equal(3, (await request)[0] & 0x07);
            }
        }

        [Fact]
        public async Task Fails_when_no_server_answers_in_SNTP()
        {
            using (var timeServer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // 0x1B is mode 3, a client packet, so the only reply does not count as an SNTP
                // answer.
                _ = Answer(timeServer, 0x1B);

                await Assert.ThrowsAsync<TimeoutException>(() => new SNTPClient(Host(timeServer)).Connect(false));
            }
        }

        /// <summary>Answers one request with the given first byte (its mode) and the time now</summary>
        private static async Task<byte[]> Answer(UdpClient server, byte firstByte)
        {
            var request = await server.ReceiveAsync();
            var reply = new byte[48];
            reply[0] = firstByte;
            // NTP counts seconds from 1900 in big-endian order, hence the reverse. The fraction
            // bytes stay zero.
            byte[] seconds = BitConverter.GetBytes((uint)(DateTime.UtcNow - new DateTime(1900, 1, 1)).TotalSeconds);
            Array.Reverse(seconds);
            // Bytes 32 and 40 hold the receive and transmit timestamps.
            seconds.CopyTo(reply, 32);
            seconds.CopyTo(reply, 40);
            await server.SendAsync(reply, reply.Length, request.RemoteEndPoint);
            return request.Buffer;
        }

        private static string Host(UdpClient client) => "127.0.0.1:" + ((IPEndPoint)client.Client.LocalEndPoint).Port;
    }
}
