/*
 * Wraps the client end of a named pipe for one request-response exchange. The constructor
 * connects, Send or SendAsync writes one line and then reads until the server closes its end, and
 * Dispose closes the pipe.
 */
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;

namespace SelleVex.Crypto
{
    internal sealed class PipeClient : System.IDisposable
    {
        private NamedPipeClientStream _client;
        private StreamReader _reader;
        private StreamWriter _writer;

        internal PipeClient(string pipeName)
        {
            _client = new NamedPipeClientStream(pipeName);
            // Waits at most 2000 ms for the server; if none answers, the timeout throws out of the
            // constructor.
            _client.Connect(2000);
            _reader = new StreamReader(_client);
            _writer = new StreamWriter(_client);
        }

        public string Send(string strToSend)
        {
            _writer.WriteLine(strToSend);
            _writer.Flush();
            // ReadToEnd returns only when the server closes or disconnects, so each instance
            // serves a single reply.
            var resultStr = _reader.ReadToEnd();
            return resultStr;
        }

        public async Task<string> SendAsync(string strToSend)
        {
            await _writer.WriteLineAsync(strToSend);
            await _writer.FlushAsync();
            string result = await _reader.ReadToEndAsync();
            return result;
        }

        public void Dispose()
        {
            _client?.Close();
            _client?.Dispose();
        }

    }
}
