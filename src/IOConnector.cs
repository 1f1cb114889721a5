/*
 * Reads newline-delimited JSON from standard input and writes JSON lines to standard output.
 * StartListening blocks, buffering partial lines across reads, parsing each complete line and
 * pushing it into a shared subject. On<T> filters that subject by the message's "type" field
 * against the lowercased class name of T and rebuilds a typed object for the callback. Send does
 * the reverse, stamping the lowercased class name as "type". Handlers must subscribe before input
 * arrives, because the subject does not replay earlier messages.
 */
using System;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ib_connector.messages
{
    internal class IOConnector
    {
        private readonly Subject<dynamic> inMessages = new Subject<dynamic>();
        private Stream input;

        public void StartListening()
        {
            input = Console.OpenStandardInput();
            var buffer = new byte[1024];
            var pending = new MemoryStream();
            int bytesRead;

            // Blocks until input arrives, and returns only when the stream ends; bytes still
            // pending then are ended as a last line.
            while (input.CanRead && ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0 || pending.Length > 0))
            {
                // The stream has ended but bytes remain pending, so a '\n' is added to push that
                // last partial line through the same path.
                if (bytesRead == 0)
                    buffer[bytesRead++] = (byte)'\n';
                pending.Write(buffer, 0, bytesRead);
                if (Array.IndexOf(buffer, (byte)'\n', 0, bytesRead) < 0)
                    continue;

                var received = pending.ToArray();
                // end is the index just after the last '\n'. For example, with "{a}\r\n{b" end is
                // 5, so "{b" is put back into pending.
                var end = Array.LastIndexOf(received, (byte)'\n') + 1;
                pending.SetLength(0);
                pending.Write(received, end, received.Length - end);

                // Only complete lines are decoded; the bytes after the last '\n' wait for the next read.
                var str = Encoding.UTF8.GetString(received, 0, end).TrimEnd('\r', '\n');
                var responses = str.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var response in responses)
                {
                    dynamic obj;
                    try
                    {
                        obj = JsonConvert.DeserializeObject<dynamic>(response);
                        inMessages.OnNext(obj);
                    }
                    catch (Exception e)
                    {
                        // A line that fails to parse ends StartListening with this wrapped
                        // exception, which carries the offending text.
                        throw new Exception("ERROR PARSING JSON:" + response, e);
                    }
                }

                Console.Out.Flush();
            }
        }

        public void StopListening()
        {
            if (input != null)
                input.Close();
        }

        /// <summary>
        /// Feeds a payload into the same subject as standard input, so matching On handlers run on
        /// the caller's thread.
        /// </summary>
        public void SimulateInput(string payload)
        {
            dynamic obj = JsonConvert.DeserializeObject<dynamic>(payload);
            inMessages.OnNext(obj);
        }

        public void Send(IBOutMsg msg)
        {
            var json = JsonConvert.SerializeObject(msg);
            // The message is round-tripped into a JObject so an extra property can be added; Add
            // throws if the message already serializes a "type" property.
            JObject jsonObj = JsonConvert.DeserializeObject<dynamic>(json);

            var typeStr = msg.GetType().Name.ToLower();

            jsonObj.Add("type", new JValue(typeStr));

            var jsonStr = JsonConvert.SerializeObject(jsonObj);

            Console.WriteLine(jsonStr);
        }

        public IDisposable On<T>(Action<T> callback) where T : IBInMsg
        {
            var msgType = typeof(T).Name.ToLower();

            // Disposing the returned handle detaches only this callback.
            return inMessages
                .Where( obj => obj.type.Value.ToLower() == msgType )
                .Select(obj => JsonConvert.SerializeObject(obj))
                .Select(json => JsonConvert.DeserializeObject<T>(json))
                .Do(msg => callback(msg))
                .Subscribe();
        }
    }
}
