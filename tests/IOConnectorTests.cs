/*
 * Tests that run the built program as a child process through dotnet. They feed it JSON lines on
 * stdin and check its stdout, stderr and exit code. One test drives an IOConnector in-process
 * through SimulateInput.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ib_connector.messages;
using Xunit;

namespace ib_connector.Tests
{
    public class IOConnectorTests
    {
        private static Process Start(string input)
        {
            // Standard input, output and error are all redirected so each test can write input and
            // read both output streams.
            var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "ib_connector.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            var process = Process.Start(info);
            process.StandardInput.Write(input);
            // Stdin is flushed but left open, so each test decides whether input ends.
            process.StandardInput.Flush();
            return process;
        }

        [Fact]
        public void StopAnswersStoppedAndExitsWhileInputStaysOpen()
        {
            // A long non-ASCII message comes first, and the type is written as STOP, so the type
            // must match regardless of case.
            var process = Start("{\"type\":\"other\",\"text\":\"" + new string('é', 2000) + "\"}\r\n{\"type\":\"STOP\"}\r\n");
            Assert.Equal("{\"type\":\"stopped\"}", process.StandardOutput.ReadLine());
            Assert.True(process.WaitForExit(10000));
            Assert.Equal(0, process.ExitCode);
        }

        [Fact]
        public void LastMessageWithoutLineBreakIsHandledWhenInputEnds()
        {
            var process = Start("{\"type\":\"stop\"}");
            // Closing stdin ends input, so the final message has no line break after it.
            process.StandardInput.Close();
            Assert.Equal("{\"type\":\"stopped\"}", process.StandardOutput.ReadLine());
            Assert.True(process.WaitForExit(10000));
        }

        [Fact]
        public void MalformedMessageEndsTheProgramWithAnError()
        {
            // The closing brace is missing.
            var process = Start("{\"type\":\"stop\"\r\n");
            Assert.Contains("ERROR PARSING JSON:{\"type\":\"stop\"", process.StandardError.ReadToEnd());
            Assert.True(process.WaitForExit(10000));
            Assert.NotEqual(0, process.ExitCode);
        }

        [Fact]
        public void OnReceivesOnlyMessagesOfItsType()
        {
            var connector = new IOConnector();
            var received = new List<Stop>();
            connector.On<Stop>(received.Add);
            // A message of another type must not reach the Stop handler.
            connector.SimulateInput("{\"type\":\"other\"}");
            Assert.Empty(received);
            connector.SimulateInput("{\"type\":\"Stop\"}");
            Assert.Single(received);
        }
    }
}
