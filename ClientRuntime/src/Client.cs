/*
 * Sends JSON-RPC 2.0 requests for printer supervision, commands and echo to a service over TCP or
 * a named pipe, and returns the text of the reply's result. Each BusinessHelper method builds a
 * request object with a fixed method name and id. It passes that object, with the shared static
 * IP, Port and CommType, to EspfClientProcessor.Send. Send serializes the object with
 * DataContractJsonSerializer and renames the parameters key to params. It then picks the
 * transport, reads the whole reply and deserializes it into EspfResponse. IP, Port and CommType
 * must be set before any call, and all callers share the static LastRequest and LastAnswer texts.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.Text;
using ClientRuntime.EspfRequest;

namespace ClientRuntime
{
    /// <summary>
    /// Chooses the transport in SendRequest, which handles TCP and PIPE and throws for UNKNOWN.
    /// </summary>
    public enum EspfCommunicationPocessType
    {
        TCP,
        PIPE,
        UNKNOWN
    }

    public static class BusinessHelper
    {            
        public static string Model = "Quanolin Primacy 2";        
        public static string IP;
        public static string Port;
        /// <summary>
        /// Only the exact text TCP selects the TCP transport through CommProcType; any other value,
        /// null included, selects PIPE.
        /// </summary>
        public static string CommType;
        public static string Printer;
        public static Color FgColor = Color.Black;
        public static Color BgColor = Color.WhiteSmoke;

        public static EspfCommunicationPocessType CommProcType
        {
            // UNKNOWN is never returned here, so SendRequest's default branch cannot be reached
            // through this property.
            get { return CommType == "TCP" ? EspfCommunicationPocessType.TCP : EspfCommunicationPocessType.PIPE; }
        }

        //parcours automate
        public static String PrinterSetEvent(String sEvent, String printer)
        {
            string resultat = null;

            // Both arguments are required, and the check throws NullReferenceException rather than
            // an argument exception, so callers that catch by type must catch that one.
            if (String.IsNullOrEmpty(sEvent) || String.IsNullOrEmpty(printer))
                throw new NullReferenceException("BusinessHelper.PrinterSetEvent");

            // Each helper uses a fixed id, and Send never compares the reply's id with it.
            string id = "225";
            // Fields left unset, here level, still travel inside params, written as null members
            // by the serializer.
            var param = new EspfParamsSupervision { action = sEvent, device = printer };
            var request = new EspfSupervision { jsonrpc = "2.0", method = "SUPERVISION.SetEvent", id = id, parameters = param };
            
            // Gets the reply's result, or the error's message when result is null.
            resultat = EspfClientProcessor.Send(IP, Port, CommProcType, request);
           
            return resultat;
        }

        //parcours automate
        public static String PrinterGetEvent(String printer)
        {
            var resultat = "";

            if (String.IsNullOrEmpty(printer))
                throw new NullReferenceException("BusinessHelper.PrinterGetEvent");

            string id = "222";
            var param = new EspfParamsSupervision { device = printer };
            // jsonrpc is not set here because the EspfRequest constructor already sets it to 2.0.
            var request = new EspfSupervision { method = "SUPERVISION.GetEvent", id = id, parameters = param };
            
            resultat = EspfClientProcessor.Send(IP, Port, CommProcType, request);
        
            return resultat;
        }

        //recuperation etat
        public static String PrinterGetState(String printer)
        {
            var resultat = "";

            if (String.IsNullOrEmpty(printer))
                throw new NullReferenceException("BusinessHelper.PrinterGetState");

            string id = "223";
            var param = new EspfParamsSupervision { device = printer };
            var request = new EspfSupervision { method = "SUPERVISION.GetState", id = id, parameters = param };
            
            resultat = EspfClientProcessor.Send(IP, Port, CommProcType, request);
        
            return resultat;
        }

        /// <summary>
        /// Returns null instead of throwing on any failure: a missing model, a transport or
        /// serialization error, or an empty result.
        /// </summary>
        public static String[] GetSupervisedPrinter(String model, String level)
        {
            string[] lpPrinters = null;
            string resultat ;

            try
            {
                if (String.IsNullOrEmpty(model))
                        throw new NullReferenceException("BusinessHelper.GetSupervisedPrinter");

                string id = "220";
                var param = new EspfParamsSupervision { device = model, level = level };
                var request = new EspfSupervision { method = "SUPERVISION.List", id = id, parameters = param };

                resultat = EspfClientProcessor.Send(IP, Port, CommProcType, request);

                // The result is split on semicolons with no trimming, so A;B gives {A, B} and A;B;
                // gives {A, B, ""} with a trailing empty element.
                if (resultat != "")
                    lpPrinters = resultat.Split(';');
                else
                    lpPrinters = null;
            }
            catch (Exception)
            {
                lpPrinters = null;
            }

            return lpPrinters;
        }

        public static string SendEcho(String echo)
        {
            // The echo text goes out unchanged in params.data, and whatever the service puts in
            // result comes back.
            string id = "ECHO10";
            var param = new EspfParamsEcho { data = echo };
            var request = new EspfEcho { method = "ECHO.Echo", id = id, parameters = param };

            return EspfClientProcessor.Send(IP, Port, CommProcType, request);
        }

        /// <summary>
        /// One request shape serves both directions, and needAdd only chooses the method name.
        /// device is not checked, so a null device is sent as a null member.
        /// </summary>
        public static string AddRemoveDevice(string device, bool needAdd)
        {
            string id = "SUPERVISION25";
            var param = new EspfParamsSupervision { device = device };
            var request = new EspfSupervision { parameters = param };
            request.method = needAdd ? "SUPERVISION.AddDevice" : "SUPERVISION.RemoveDevice";
            request.id = id;

            return EspfClientProcessor.Send(IP, Port, CommProcType, request);
        }

        /// <summary>
        /// timeout is carried as text in params.timeout; it is not parsed or checked here.
        /// </summary>
        public static string SendCommand(string device, string cmd, string timeout)
        {
            string id = "CMD42";
            var param = new EspfParamsCmd { command = cmd, device = device, timeout = timeout };
            var request = new EspfCmd { parameters = param };
            request.method = "CMD.SendCommand";
            request.id = id;

            return EspfClientProcessor.Send(IP, Port, CommProcType, request);
        }

        public static string GetStatus(string device)
        {
            string id = "CMD54";
            var param = new EspfParamsCmd { device = device };
            var request = new EspfCmd { parameters = param };
            request.method = "CMD.GetStatus";
            request.id = id;

            return EspfClientProcessor.Send(IP, Port, CommProcType, request);
        }

        /// <summary>
        /// Reads a stream to its end and returns an array holding exactly the bytes read, doubling
        /// the buffer whenever it fills. With initialLength 4 and a 5-byte stream, the reads fill 4
        /// bytes and ReadByte finds a fifth. The buffer then grows to 8 with read at 5, the next
        /// Read returns 0, and the result is shrunk to 5 bytes.
        /// </summary>
        public static byte[] ReadFully(Stream stream, int initialLength)
        {
            // If we've been passed an unhelpful initial length, just
            // use 32K.
            if (initialLength < 1)
            {
                initialLength = 32768;
            }

            byte[] buffer = new byte[initialLength];
            int read = 0;

            int chunk;
            // Read may return fewer bytes than asked, so the offset read advances by each chunk
            // until Read returns 0.
            while ((chunk = stream.Read(buffer, read, buffer.Length - read)) > 0)
            {
                read += chunk;

                // If we've reached the end of our buffer, check to see if there's
                // any more information
                if (read == buffer.Length)
                {
                    int nextByte = stream.ReadByte();

                    // End of stream? If so, we're done
                    if (nextByte == -1)
                    {
                        // No copy is needed here, because the buffer's length already equals read.
                        return buffer;
                    }

                    // Nope. Resize the buffer, put in the byte we've just
                    // read, and continue
                    byte[] newBuffer = new byte[buffer.Length * 2];
                    Array.Copy(buffer, newBuffer, buffer.Length);
                    newBuffer[read] = (byte)nextByte;
                    buffer = newBuffer;
                    read++;
                }
            }

            // Buffer is now too big. Shrink it.
            byte[] ret = new byte[read];
            Array.Copy(buffer, ret, read);
            return ret;
        }

        /// <summary>
        /// Extension method that keeps the first maxLength characters; null and empty come back
        /// unchanged. For example, printer with 3 gives pri. A negative maxLength makes Substring
        /// throw ArgumentOutOfRangeException for any non-empty value.
        /// </summary>
        public static string Truncate(this string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            return value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }
    }


    //---------------------------------------------------------------------------
    public static class EspfClientProcessor
    {
        /// <summary>
        /// Both texts are set inside each Send before the next step that can fail, so after an
        /// exception they still hold the request and reply involved.
        /// </summary>
        public static string LastRequest = "";
        public static string LastAnswer = "";

        //---------------------------------------------------------------------------  
        public static string Send(String ip, String port, EspfCommunicationPocessType ctype, Object obj)
        {
            try
            {
                LastRequest = SerializationTools.jsonSerialize(obj, obj.GetType());
                // The field is named parameters because params is a C# keyword, and JSON-RPC
                // expects the key "params". Only the key is renamed, not values that hold the word.
                LastRequest = LastRequest.Replace("\"parameters\":", "\"params\":");
            }
            catch (Exception ex)
            {
                // Any serialization failure is wrapped here, and the request's method name is read
                // through a cast to EspfRequest.
                throw new Exception("Serialisation Error(Server Side) : " + ex.Message + "\r\n obj:>" + ((EspfRequest.EspfRequest)obj).method);
            }

            // Transport errors from SendRequest pass through Send without further wrapping.
            LastAnswer = SendRequest(ctype, ip, port, LastRequest);
            var answer = new EspfRequest.EspfResponse();

            try
            {
                // An empty answer, from a service that closes the connection without replying,
                // cannot be parsed and ends up here with the empty text shown between the markers.
                answer = (EspfRequest.EspfResponse)SerializationTools.jsonDeserialize(LastAnswer, typeof(EspfRequest.EspfResponse));
            }
            catch (Exception ex)
            {
                throw new Exception("Serialisation Error : " + ex.Message + "\r\n answer:>" + LastAnswer + "<\r\n");
            }

            // When result is null, the error's message is returned in its place, so callers get a
            // string either way.
            if (answer.result == null)
                return answer.error.message;
            
            return answer.result;
        }

        //---------------------------------------------------------------------------
        public static string SendRequest(EspfCommunicationPocessType ctype, string ip, string port, string request)
        {            
            // Repeats the key rename from Send so that text passed straight to SendRequest also
            // carries params; on text already renamed it changes nothing.
            request = request.Replace("\"parameters\":", "\"params\":");
            switch (ctype)
            {
                case EspfCommunicationPocessType.TCP:
                    return SendRequestTcp(ip, port, request);

                case EspfCommunicationPocessType.PIPE:
                    return SendRequestPipe(ip, port, request);

                default:
                    throw new Exception("Unknown Serialization Process");
            }
        }

        //---------------------------------------------------------------------------
        public static string SendRequestTcp(string ip, string port, string request)
        {
            // The constructor connects at once, and Port is held as text and parsed here into the
            // port number.
            TcpClient client = new TcpClient(ip, int.Parse(port));
            var resultat = string.Empty;

            // A failure after connecting is reported as a communication error. A refused connection
            // or a non-numeric port fails before this try and propagates to the caller as it is.
            try
            {
                NetworkStream ns = client.GetStream();

                byte[] bytes = Encoding.UTF8.GetBytes(request);
                // The request is written as UTF-8 bytes with no length prefix or terminator added.
                ns.Write(bytes, 0, bytes.Length);
                ns.Flush();

                var newsize = 1024;
                var buffer1 = new byte[newsize];
                var readed = 0;
                var received = new MemoryStream();

                var readok = false;
                // Reading goes on, however many segments the reply comes in and however far apart,
                // until the bytes received form one complete JSON answer or the service closes the
                // connection.
                while (!readok)
                {
                    readed = ns.Read(buffer1, 0, buffer1.Length);

                    received.Write(buffer1, 0, readed);
                    // Everything received so far is parsed again after every read. A reply that
                    // arrives as {"id" and then :1} is accepted only once the closing brace has
                    // come.
                    readok = readed == 0 || IsCompleteJson(received.ToArray());
                }
                // The bytes are decoded together, so a character split between two reads stays whole.
                resultat = Encoding.UTF8.GetString(received.ToArray());

                ns.Close();
            }
            catch(Exception ex)
            {
                throw new Exception("Communication Error : " + ex.Message);
            }
            finally
            {
                client.Close();
            }
            
            return (resultat);
        }

        //---------------------------------------------------------------------------
        public static string SendRequestPipe(string ip, string port, string request)
        {
            var resultat = string.Empty;
            // ip serves as the pipe server name and port as the pipe name, so the same settings
            // drive both transports.
            NamedPipeClientStream pipeClient = new NamedPipeClientStream(ip, port, PipeDirection.InOut);

            try
            {
                // Waits at most 1000 ms. A timeout is reported below as a communication error.
                pipeClient.Connect(1000);
                //We are connected, thus communicate using PipeStream...
                pipeClient.ReadMode = System.IO.Pipes.PipeTransmissionMode.Message;

                // If this check fails, nothing is written and an empty string is returned, which
                // Send then fails to deserialize.
                if (pipeClient.IsConnected)
                {
                    byte[] serverRequest = System.Text.Encoding.UTF8.GetBytes(request);

                    pipeClient.Write(serverRequest, 0, serverRequest.Length);

                    var nLen = 0;
                    var buff = new byte[1024];
                    var received = new MemoryStream();

                    // Reads 1024-byte chunks until the service's message ends, so replies longer
                    // than the buffer are joined, and decodes them together once the message is whole.
                    do
                    {
                        nLen = pipeClient.Read(buff, 0, 1024);

                        received.Write(buff, 0, nLen);
                    }
                    while (!pipeClient.IsMessageComplete);
                    resultat = System.Text.Encoding.UTF8.GetString(received.ToArray());
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Communication Error : " + ex.Message);
            }
            finally
            {
                // Close and Dispose run on every path, whether the exchange succeeded or threw.
                pipeClient.Close();
                pipeClient.Dispose();
            }

            return resultat;
        }

        //---------------------------------------------------------------------------
        // True when data holds one whole JSON value: one cut short fails to read.
        private static bool IsCompleteJson(byte[] data)
        {
            try
            {
                // The Max quotas let a large reply be parsed without hitting the reader's size
                // limits.
                var reader = JsonReaderWriterFactory.CreateJsonReader(data, System.Xml.XmlDictionaryReaderQuotas.Max);
                // The empty loop walks every node, so a truncated value throws before true is
                // returned.
                while (reader.Read())
                {
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        //---------------------------------------------------------------------------
        private static Random random = new Random((int)DateTime.Now.Ticks);
        /// <summary>
        /// Builds size characters with codes from 32 to 125, computed as floor(94 * x + 32) for x
        /// in [0, 1); for x = 0.5 this gives 79, the letter O. A size of zero or less returns an
        /// empty string. All calls share one Random seeded from the clock's ticks.
        /// </summary>
        public static string RandomString(int size)
        {
            StringBuilder builder = new StringBuilder();
            
            for (int i = 0; i < size; i++)
            {
                char ch = Convert.ToChar(Convert.ToInt32(Math.Floor(94 * random.NextDouble() + 32)));
                builder.Append(ch);
            }

            return builder.ToString();
        }
    }

    //---------------------------------------------------------------------------
    public class SerializationTools
    {
        //---------------------------------------------------------------------------
        public static String jsonSerialize(Object obj, Type type)
        {
            // Public fields of types without data-contract attributes are written under their own
            // names, which is why the parameters key shows up in the JSON text.
            MemoryStream stream = new MemoryStream();
            DataContractJsonSerializer ser = new DataContractJsonSerializer(type);
            ser.WriteObject(stream, obj);

            // The stream is rewound because WriteObject leaves its position at the end, and
            // reading from there would return nothing.
            stream.Position = 0;
            StreamReader sr = new StreamReader(stream);

            return sr.ReadToEnd();
        }

        //---------------------------------------------------------------------------
        public static Object jsonDeserialize(string objectData, Type type)
        {
            var ser = new DataContractJsonSerializer(type);
            object result;

            // The text is encoded back to UTF-8 because the serializer reads bytes, not strings.
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(objectData)))
            {
                result = ser.ReadObject(stream);
            }

            return result;
        }
    }

    namespace EspfRequest
    {
        //---------------------------------------------------------------------------
        public class EspfRequest
        {
            // REQUEST

            public string jsonrpc;
            public string method;
            public string id;

            //---------------------------------------------------------------------------
            public EspfRequest()
            {
                // Every request type derives from this class, so each one carries jsonrpc 2.0 even
                // when its builder leaves the field unset.
                jsonrpc = "2.0";
            }
        }

        //---------------------------------------------------------------------------
        // PRINT
        public class EspfPrint : EspfRequest
        {
            public EspfParamsPrint parameters;
        }

        //---------------------------------------------------------------------------
        public class EspfParamsPrint
        {
            public string session;
            public string face;
            public string panel;
            public string data;
            public string device;
        }

        //---------------------------------------------------------------------------
        // SETTING
        public class EspfSetting : EspfRequest
        {
            public EspfParamsSetting parameters;
        }

        //---------------------------------------------------------------------------
        public class EspfParamsSetting
        {
            public string session;
            public string format;
            public string data;
            public string device;
        }

        //---------------------------------------------------------------------------
        // SUPERVISION
        public class EspfSupervision : EspfRequest
        {
            public EspfParamsSupervision parameters;
        }

        //---------------------------------------------------------------------------
        public class EspfParamsSupervision
        {
            public string level;
            public string action;
            public string device;
        }

        //---------------------------------------------------------------------------
        // CMD
        public class EspfCmd : EspfRequest
        {
            public EspfParamsCmd parameters;
        }

        //---------------------------------------------------------------------------
        public class EspfParamsCmd
        {
            public string command;
            public string timeout;
            public string device;
        }

        //---------------------------------------------------------------------------
        // ECHO
        public class EspfEcho : EspfRequest
        {
            public EspfParamsEcho parameters;
        }

        //---------------------------------------------------------------------------
        public class EspfParamsEcho
        {
            public string data;
        }

        //---------------------------------------------------------------------------
        // ERROR
        public class EspfError
        {
            public int code;
            /// <summary>
            /// This message is what Send returns when the reply's result is null.
            /// </summary>
            public string message;
        }

        //---------------------------------------------------------------------------
        // RESPONSE
        public class EspfResponse
        {
            public string jsonrpc;
            public string result;
            public EspfError error;
            public string id;

            //---------------------------------------------------------------------------
            public EspfResponse()
            {
                jsonrpc = "2.0";
            }
        }
    }
}
