// Stand-in for the printer supervision service that ClientRuntime talks to. The real service
// commands printers; this one only keeps a list of named devices, each with a state text and a
// pending event, and answers the JSON-RPC 2.0 calls that ClientRuntime sends, over TCP on
// 127.0.0.1: one request a connection, written with no terminator, one answer, then close.
// Usage: mono EspfService.exe PORT DEVICESFILE (one device a line: NAME;STATE;EVENT).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading;

namespace EspfService
{
    [DataContract]
    public class Request
    {
        [DataMember] public string jsonrpc;
        [DataMember] public string method;
        [DataMember] public string id;
        [DataMember(Name = "params")] public RequestParams parameters;
    }

    [DataContract]
    public class RequestParams
    {
        [DataMember] public string device;
        [DataMember] public string level;
        [DataMember] public string action;
        [DataMember] public string command;
        [DataMember] public string timeout;
        [DataMember] public string data;
    }

    [DataContract]
    public class Error
    {
        [DataMember] public int code;
        [DataMember] public string message;
    }

    [DataContract]
    public class Response
    {
        [DataMember(Order = 0)] public string jsonrpc = "2.0";
        [DataMember(Order = 1)] public string id;
        [DataMember(Order = 2, EmitDefaultValue = false)] public string result;
        [DataMember(Order = 3, EmitDefaultValue = false)] public Error error;
    }

    public class Device
    {
        public string Name;
        public string State;
        public string Event;
    }

    public class SupervisionService
    {
        private readonly List<Device> devices = new List<Device>();
        private TcpListener listener;

        /// <summary>
        /// Each line is NAME;STATE;EVENT, EVENT being NONE or NAME:ACTION,ACTION.
        /// </summary>
        public SupervisionService(IEnumerable<string> deviceLines)
        {
            foreach (string line in deviceLines.Where(l => l.Trim() != ""))
            {
                string[] fields = line.Split(';');
                devices.Add(new Device { Name = fields[0], State = fields[1], Event = fields[2] });
            }
        }

        /// <summary>
        /// Listens on 127.0.0.1:port (0 takes a free port) and serves on a background thread.
        /// Returns the port.
        /// </summary>
        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return; // stopped
                }
                using (client)
                {
                    try
                    {
                        Request request = ReadRequest(client.GetStream());
                        if (request == null)
                            continue;
                        Response response = Answer(request);
                        Console.WriteLine(request.method + " " + (request.parameters == null ? "" : request.parameters.device) +
                            " -> " + (response.error == null ? response.result : response.error.message));
                        var serializer = new DataContractJsonSerializer(typeof(Response));
                        var answer = new MemoryStream();
                        serializer.WriteObject(answer, response);
                        client.GetStream().Write(answer.ToArray(), 0, (int)answer.Length);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Reads until the bytes received form one complete JSON request, or null if the client
        /// closes first.
        /// </summary>
        private static Request ReadRequest(NetworkStream stream)
        {
            var received = new MemoryStream();
            var buffer = new byte[1024];
            int count;
            while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                received.Write(buffer, 0, count);
                try
                {
                    return (Request)new DataContractJsonSerializer(typeof(Request)).ReadObject(new MemoryStream(received.ToArray()));
                }
                catch (Exception)
                {
                    // Not a complete JSON object yet.
                }
            }
            return null;
        }

        private Response Answer(Request request)
        {
            RequestParams p = request.parameters ?? new RequestParams();
            var response = new Response { id = request.id };
            Device device = devices.FirstOrDefault(d => d.Name == p.device);

            switch (request.method)
            {
                case "SUPERVISION.List":
                    response.result = string.Join(";", devices.Select(d => d.Name));
                    return response;
                case "SUPERVISION.AddDevice":
                    if (device == null)
                        devices.Add(new Device { Name = p.device, State = "READY", Event = "NONE" });
                    response.result = "OK";
                    return response;
                case "ECHO.Echo":
                    response.result = p.data;
                    return response;
                case "SUPERVISION.RemoveDevice":
                case "SUPERVISION.GetState":
                case "CMD.GetStatus":
                case "SUPERVISION.GetEvent":
                case "SUPERVISION.SetEvent":
                case "CMD.SendCommand":
                    break;
                default:
                    response.error = new Error { code = -32601, message = "Method not found" };
                    return response;
            }

            if (device == null)
            {
                response.error = new Error { code = -32000, message = "PRINTER_NOT_SUPERVISED" };
                return response;
            }
            switch (request.method)
            {
                case "SUPERVISION.RemoveDevice":
                    devices.Remove(device);
                    response.result = "OK";
                    break;
                case "SUPERVISION.GetEvent":
                    response.result = device.Event;
                    break;
                case "SUPERVISION.SetEvent":
                    // "E1:OK" answers the pending event "E1:OK,CANCEL".
                    string[] answer = (p.action ?? "").Split(':');
                    string[] pending = device.Event.Split(':');
                    if (answer.Length == 2 && pending.Length == 2 && answer[0] == pending[0] && pending[1].Split(',').Contains(answer[1]))
                    {
                        device.Event = "NONE";
                        response.result = "OK";
                    }
                    else
                        response.error = new Error { code = -32001, message = "EVENT_NOT_PENDING" };
                    break;
                case "CMD.SendCommand":
                    response.result = "OK";
                    break;
                default:
                    response.result = device.State;
                    break;
            }
            return response;
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            int port = new SupervisionService(File.ReadAllLines(args[1])).Start(int.Parse(args[0]));
            Console.WriteLine("Supervision service stand-in listening on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
