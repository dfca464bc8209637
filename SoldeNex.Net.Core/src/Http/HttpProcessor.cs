/*
 * Parses an HTTP request that arrives as text lines and answers it, using a state machine that
 * moves from RequestLine to Header, then Content, then Done, and stores the method, path, headers
 * and query or body values in case-insensitive dictionaries. ProcessRequest then copies the server
 * settings into fields and sends GET and POST requests through ProcessGetOrPost. That method shows
 * a debug index or a test form for a packet type, or builds a Packet by reflection from the
 * collected values, or serves a static file, or writes a 404 page. Parsing and dispatch share the
 * query dictionary, so ProcessPacket sees exactly what Process stored. WritePackets and the HTML
 * writers read fields that ProcessRequest sets, so they depend on it having run first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using SoldeNex.Net.Core.Log;
using SoldeNex.Net.Core.Packets;

namespace SoldeNex.Net.Core.Http
{
    using System.Text;

    public class HttpProcessor
    {
        /// <summary>
        /// Process moves this forward one state at a time, and ProcessRequest sets it back to
        /// RequestLine so the same instance can read the next request.
        /// </summary>
        private HttpProcessingState currentState = HttpProcessingState.RequestLine;
        private HttpMethod method;
        private string localPath;
        private string version;
        /// <summary>
        /// Holds the last computed answer, which KeepAlive returns unchanged when the current
        /// request has no Connection header.
        /// </summary>
        private bool keepAlive;
        /// <summary>
        /// Case-insensitive keys, so a client sending "content-length" still matches the
        /// "Content-Length" lookup in ContentLength.
        /// </summary>
        private readonly Dictionary<string, string> header
            = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Name of the last header read, so an indented continuation line can be appended to that
        /// header's value.
        /// </summary>
        private string currentHeaderKey;
        /// <summary>
        /// Holds URL query parameters and body values in one dictionary, so a body value overwrites
        /// a query parameter of the same name.
        /// </summary>
        private readonly Dictionary<string, string> query
            = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Key of the last "Key: value" body line; if it is still null when the body is complete,
        /// the body is parsed as a form-encoded string instead.
        /// </summary>
        private string currentQueryKey;
        private ILog log;
        /// <summary>
        /// Created only when a request enters the Content state, so CurrentContentLength reports 0
        /// until then.
        /// </summary>
        private StringBuilder content;
        /// <summary>
        /// These settings, debugMode and allPacketTypes stay null or default until ProcessRequest
        /// copies them from the server.
        /// </summary>
        private HtmlConfiguration configuration;
        private HtmlStyleSheet styleSheet;
        private HtmlFiles files;
        private bool debugMode;
        private PacketRegistration[] allPacketTypes;

        public HttpProcessingState CurrentState
        {
            get { return currentState; }
        }

        public HttpMethod Method
        {
            get { return method; }
        }

        public string LocalPath
        {
            get { return localPath; }
        }

        public string Version
        {
            get { return version; }
        }

        /// <summary>
        /// Returns 0 when the header is absent; int.Parse throws on text that is not a number or is
        /// too large, and a negative value parses here and is rejected when the header block ends.
        /// </summary>
        public int ContentLength
        {
            get
            {
                string result;
                if (!header.TryGetValue("Content-Length", out result))
                {
                    return 0;
                }

                return int.Parse(result, NumberFormatInfo.InvariantInfo);
            }
        }

        /// <summary>
        /// Counts characters of the body read so far, including the "\n" that the array overload of
        /// Process adds to each body line.
        /// </summary>
        public int CurrentContentLength
        {
            get
            {
                if (content != null)
                {
                    return content.Length;
                }

                return 0;
            }
        }

        /// <summary>
        /// Does a substring test on the upper-cased header, so "keep-alive, Upgrade" yields true
        /// and "close" yields false, and the result is cached in keepAlive.
        /// </summary>
        public bool KeepAlive
        {
            get {
                string field;
                if (!header.TryGetValue("Connection", out field))
                {
                    return keepAlive;
                }

                keepAlive = field.ToUpper(CultureInfo.InvariantCulture).IndexOf("KEEP-ALIVE") >= 0;
                return keepAlive;
            }
        }

        /// <summary>
        /// Cleared at each new request line and set only by ProcessPacket.
        /// </summary>
        private Packet receivedPacket;

        public Packet ReceivedPacket
        {
            get { return receivedPacket; }
        }

        /// <summary>
        /// TryGetValue leaves result null for a missing key, so the indexer returns null and does
        /// not throw.
        /// </summary>
        public string this[string key]
        {
            get
            {
                string result;
                query.TryGetValue(key, out result);
                return result;
            }
        }

        /// <summary>
        /// At most one carriage return is stripped from a header line, the leading one if present,
        /// so "Host: x\r" reaches Process(string) as "Host: x".
        /// </summary>
        public void Process(string[] textLines)
        {
            foreach ( string textLine in textLines )
            {
                // Content lines keep their line break, so it counts toward Content-Length.
                if ( currentState == HttpProcessingState.Content )
                {
                    Process( textLine + "\n" );
                }
                else if ( textLine.StartsWith( "\r" ) )
                {
                    Process( textLine.Substring( 1 ) );
                }
                else if ( textLine.EndsWith( "\r" ) )
                {
                    Process( textLine.Substring( 0, textLine.Length - 1 ) );
                }
                else
                {
                    Process( textLine );
                }
            }
        }

        /// <summary>
        /// Includes /t/r/n but ignores /r/n
        /// </summary>
        public void Process(string textLine)
        {
            // Example: "GET /Login?user=a HTTP/1.1" gives firstSpace 3, the method text "GET"
            // parsed to HttpMethod ignoring case, and the version "HTTP/1.1".
            if (currentState == HttpProcessingState.RequestLine)
            {
                int firstSpace = textLine.IndexOf(' ');
                int lastSpace = textLine.LastIndexOf(' ');

                // Needs a non-empty method and two distinct spaces, so "GET /" or a line with a
                // single space throws.
                if (firstSpace <= 0 || lastSpace <= firstSpace)
                {
                    throw new ServerException(string.Format("Syntax error in HTTP request line: {0}", textLine));
                }

                string methodText = textLine.Substring(0, firstSpace);

                // Enum.Parse fails on an unknown name, and that failure is rethrown as a
                // ServerException with the method text.
                try
                {
                    method = (HttpMethod) Enum.Parse(typeof(HttpMethod), methodText, true);
                }
                catch
                {
                    throw new ServerException(string.Format("Invalid method in HTTP request: {0}", methodText));
                }

                // Upper-casing lets "http/1.0" pass the "HTTP/" prefix check.
                version = textLine.Substring(lastSpace + 1).ToUpper(CultureInfo.InvariantCulture);

                if (!version.StartsWith("HTTP/"))
                {
                    throw new ServerException(string.Format("Invalid version in HTTP request: {0}", version));
                }

                // Per-request state is cleared only after the line has been validated; a rejected
                // line throws before this point and leaves the previous request's headers in
                // place.
                header.Clear();
                query.Clear();
                currentHeaderKey = null;
                currentState = HttpProcessingState.Header;
                receivedPacket = null;

                // Adding a host turns the request target into an absolute URI, so "/Login?x=1"
                // gives LocalPath "/Login" and Query "?x=1"; a target that Uri cannot parse throws
                // here.
                Uri uri = new Uri("http://localhost" + textLine.Substring(firstSpace + 1, lastSpace - firstSpace - 1));

                localPath = uri.LocalPath;

                // Removing the leading slash lets the path match packet tag names and file keys,
                // and the root path "/" becomes "".
                if (localPath.StartsWith("/"))
                {
                    localPath = localPath.Substring(1);
                }

                // Uri.Query keeps its leading '?', so a length above 1 means at least one
                // character follows it.
                if (uri.Query.Length > 1)
                {
                    string[] values = uri.Query.Substring(1).Split('&');

                    foreach (string value in values)
                    {
                        // "a=1" stores a → "1", "flag" stores flag → "", and "=x" has its '=' at
                        // index 0, so it is stored whole as a key with an empty value; a repeated
                        // key keeps its last value.
                        int index = value.IndexOf('=');

                        if (index > 0)
                        {
                            // Query and form values are decoded with true as the second argument,
                            // while header values and "Key: value" body values use false.
                            query[value.Substring(0, index)] = HttpDecoder.Decode(value.Substring(index + 1), true);
                        }
                        else
                        {
                            query[value] = "";
                        }
                    }
                }
            }
            else if (currentState == HttpProcessingState.Header)
            {
                // A blank line ends the headers, and Content-Length decides whether a body follows
                // (Content) or the request is complete (Done).
                if (textLine.Length == 0)
                {
                    int contentLength = ContentLength;

                    if (contentLength < 0)
                    {
                        // Example: "Content-Length: -5" parses to -5 and is rejected here.
                        throw new ServerException(string.Format("Invalid Content-Length in HTTP request: {0}", contentLength));
                    }

                    if (contentLength == 0)
                    {
                        currentState = HttpProcessingState.Done;
                    }
                    else
                    {
                        currentState = HttpProcessingState.Content;
                        content = new StringBuilder();
                        currentQueryKey = null;
                    }
                }
                else if (char.IsWhiteSpace(textLine[0]))
                {
                    if (currentHeaderKey != null)
                    {
                        header[currentHeaderKey] += HttpDecoder.Decode(textLine.Trim(), false);
                    }
                }
                else
                {
                    int separator = textLine.IndexOf(':');

                    // Lines with no colon, or with a colon as the first character, are ignored; a
                    // repeated header name overwrites the earlier value.
                    if (separator > 0)
                    {
                        currentHeaderKey = textLine.Substring(0, separator).Trim();
                        header[currentHeaderKey] = HttpDecoder.Decode(textLine.Substring(separator + 1).Trim(), false);
                    }
                }
            }
            else if (currentState == HttpProcessingState.Content)
            {
                // Only a direct caller can pass an empty line here, because the array overload
                // appends "\n" to every body line.
                if (textLine.Length == 0)
                {
                    return;
                }

                // An indented line, or a bare "\n" from a blank body line, extends the value of
                // the last "Key: value" line; the bare "\n" adds nothing after Trim.
                if (char.IsWhiteSpace(textLine[0]))
                {
                    if (currentQueryKey != null)
                    {
                        query[currentQueryKey] += HttpDecoder.Decode(textLine.Trim(), false);
                    }
                }
                else
                {
                    int separator = textLine.IndexOf(':');

                    if (separator > 0)
                    {
                        currentQueryKey = textLine.Substring(0, separator).Trim();
                        query[currentQueryKey] = HttpDecoder.Decode(textLine.Substring(separator + 1).Trim(), false);
                    }
                }

                // The line is counted after key handling, so the length check below includes it.
                content.Append( textLine );

                // Compares characters read with the declared length, e.g. Content-Length 7 and the
                // single line "a=1&b=2" plus its "\n" gives 8 ≥ 7, so the body is complete.
                if ( content.Length >= ContentLength )
                {
                    // When no "Key: value" line was seen, the whole body is split on '&' and
                    // decoded the same way as the URL query.
                    if ( currentQueryKey == null )
                    {
                        string[] values = content.ToString().Split( '&' );

                        foreach ( string value in values )
                        {
                            int index = value.IndexOf( '=' );

                            if ( index > 0 )
                            {
                                query[value.Substring( 0, index )] = HttpDecoder.Decode( value.Substring( index + 1 ), true );
                            }
                            else
                            {
                                query[value] = "";
                            }
                        }
                    }

                    currentState = HttpProcessingState.Done;                
                }
            }
        }

        /// <summary>
        /// Expects parsing to have reached a complete request, because it reads method, localPath
        /// and query as Process left them.
        /// </summary>
        public void ProcessRequest(ServerConnection connection, ServerSession session)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            // Copying the settings here is what makes ProcessGetOrPost, the Write* helpers and
            // later WritePackets calls work, since they read these fields.
            var server = connection.Server;

            configuration = server.HtmlConfiguration;
            styleSheet = server.HtmlStyleSheet;
            files = server.HtmlFiles;

            debugMode = server.HttpDebugMode;
            allPacketTypes = server.GetAllPacketTypes();
            log = connection.Log;

            var response = new StringWriter(CultureInfo.InvariantCulture);
            byte[] bytes = null;

            // Only GET and POST are dispatched; any other method gets a 501 page.
            if (method == HttpMethod.Get ||
                method == HttpMethod.Post)
            {
                bytes = ProcessGetOrPost(response);
            }
            else
            {
                connection.Log.Warn("Method {0} is not implemented", method);
                WriteError(HttpStatus.NotImplemented, response);
            }

            // ProcessGetOrPost returns bytes only for a static file, where header and binary body
            // are already joined; every other branch leaves text in response, which is encoded
            // here.
            if (bytes == null)
            {
                bytes = Encoding.Default.GetBytes(response.ToString());
            }

            // After a packet request nothing was written to response, so bytes is empty here;
            // WritePackets sends the reply as a separate response.
            connection.Client.Send(bytes);
            response.Dispose();

            // Resetting here is what lets the next request line on the same connection be parsed.
            currentState = HttpProcessingState.RequestLine;
        }

        /// <summary>
        /// Lookup order is the debug index, then packet tag names ignoring case, then static files,
        /// then 404, so a packet tag hides a file with the same name.
        /// </summary>
        public byte[] ProcessGetOrPost(TextWriter response)
        {
            if (debugMode)
            {
                // In debug mode both "" and any path starting with "index.", e.g. "index.html",
                // show the index.
                if (localPath.Length == 0 || localPath.StartsWith("index."))
                {
                    WriteIndex(response);
                    return null;
                }
            }

            foreach (var packetType in allPacketTypes)
            {
                if (String.Equals(packetType.TagName, localPath, StringComparison.InvariantCultureIgnoreCase))
                {
                    string mode;
                    // The test form appears only when debug mode is on and the query has
                    // mode=debug; otherwise a matching path always builds a packet, even in debug
                    // mode.
                    if (debugMode && query.TryGetValue("mode", out mode)
                        && String.Equals(mode, "debug", StringComparison.InvariantCultureIgnoreCase))
                    {
                        WriteDebugForm(packetType, response);
                    }
                    else
                    {
                        ProcessPacket(packetType);
                    }
                    return null;
                }
            }

            // A null result means the path names no stored file and leads to the 404 below.
            var file = files[localPath];

            if (file != null)
            {
                byte[] headerbytes;

                WriteStatus(HttpStatus.OK, response);
                response.WriteLine("Server: {0}", configuration.ServerName);
                response.WriteLine("Content-Type: {0}", file.MimeType);
                response.WriteLine("Content-Length: {0}", file.Length);
                response.WriteLine();
                // Nothing was written to response before this point, so these bytes hold only the
                // status line and headers.
                headerbytes = Encoding.Default.GetBytes(response.ToString());

                // Content-Length counts file bytes only, and the header bytes and file data are
                // copied into one buffer so a single Send writes both.
                var bytes = new byte[headerbytes.Length + file.Length];

                Array.Copy(headerbytes, bytes, headerbytes.Length);
                Array.Copy(file.GetData(), 0, bytes, headerbytes.Length, file.Length);

                return bytes;
            }

            log.Warn("URL not found: {0}", localPath);
            WriteError(HttpStatus.NotFound, response);
            return null;
        }

        /// <summary>
        /// Each plain query key sets a member on the new packet, and a key "Member.Field" goes one
        /// level deep: Member is found as a public property or field and Field is set on its
        /// object. Only the first dot splits, so "A.B.C" tries to set "B.C" on A, which no member
        /// can match. Keys that match no member are skipped because SetField's result is not
        /// checked.
        /// </summary>
        public void ProcessPacket(PacketRegistration packetType)
        {
            Type type = packetType.PacketType;
            // GetConstructor returns null for a type without a public parameterless constructor,
            // so such a packet type fails with NullReferenceException here.
            Packet packet = (Packet)type.GetConstructor(new Type[0]).Invoke(new object[0]);

            foreach (var pair in query)
            {
                string key = pair.Key;
                int index = key.IndexOf( '.' );

                if ( index < 0 )
                {
                    SetField( packet, key, pair.Value );
                }
                else
                {
                    string memberKey = key.Substring( 0, index );

                    PropertyInfo memberProperty = type.GetProperty( memberKey, BindingFlags.Public | BindingFlags.Instance );

                    if ( memberProperty != null )
                    {
                        object memberObject = memberProperty.GetValue( packet, null );

                        // A null member object is created with its parameterless constructor and
                        // stored on the packet before its field is set, so the value is not lost.
                        if ( memberObject == null )
                        {
                            memberObject = memberProperty.PropertyType.GetConstructor( new Type[0] ).Invoke( new object[0] );
                            memberProperty.SetValue( packet, memberObject, null );
                        }

                        SetField( memberObject, key.Substring( index + 1 ), pair.Value );
                    }
                    else
                    {
                        // The field lookup runs only when no property has that name, so a property
                        // wins over a field.
                        FieldInfo memberField = type.GetField( memberKey, BindingFlags.Public | BindingFlags.Instance );

                        if ( memberField != null )
                        {
                            object memberObject = memberField.GetValue( packet );

                            if ( memberObject == null )
                            {
                                memberObject = memberField.FieldType.GetConstructor( new Type[0] ).Invoke( new object[0] );
                                memberField.SetValue( packet, memberObject );
                            }

                            SetField( memberObject, key.Substring( index + 1 ), pair.Value );
                        }
                    }
                }
            }

            // Callers read the built packet through ReceivedPacket.
            receivedPacket = packet;
        }

        /// <summary>
        /// Tries the "Xml"-prefixed name first: "Count" checks "XmlCount" as property then field,
        /// then falls back to "Count". The recursion ends because the prefixed name already starts
        /// with "Xml". Returns false if neither exists, and conversion errors from ConvertType
        /// propagate.
        /// </summary>
        private bool SetField(object packet, string name, string value)
        {
            if (!name.StartsWith("Xml") && SetField(packet, "Xml" + name, value))
            {
                return true;
            }
            
            Type type = packet.GetType();
            PropertyInfo property;

            if ((property = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public)) != null)
            {
                property.SetValue(packet, ConvertType(value, property.PropertyType), null);
                return true;
            }

            FieldInfo field;

            if ((field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public)) != null)
            {
                field.SetValue(packet, ConvertType(value, field.FieldType));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Arrays are split on ';' and each trimmed piece is converted on its own, so "1; 2;3" for
        /// int[] gives {1, 2, 3}; an empty value still gives one empty piece, which fails for int.
        /// </summary>
        private object ConvertType(string value, Type type)
        {
            if (type.IsArray)
            {
                Type elementType = type.GetElementType();

                string[] pieces = value.Split(';');

                Array array = Array.CreateInstance(elementType, pieces.Length);

                for (int i = 0; i < pieces.Length; i++)
                {
                    array.SetValue(ConvertType(pieces[i].Trim(), elementType), i);
                }

                return array;
            }

            // Enum.Parse is called without ignoreCase, so names must match exactly; numeric
            // strings are also accepted.
            if (type.BaseType == typeof(Enum))
            {
                return Enum.Parse(type, value);
            }

            if (type == typeof(KeyValueList))
            {
                KeyValueList list = new KeyValueList();

                try
                {
                    using (StringReader reader = new StringReader(value))
                    using (XmlTextReader xml = new XmlTextReader(reader))
                    {
                        // DTDs are prohibited and the resolver is null, so the reader loads no
                        // external resources while reading the value.
                        xml.DtdProcessing = DtdProcessing.Prohibit;
                        xml.XmlResolver = null;
                        list.ReadXml(xml);
                    }
                }
                catch (Exception exc)
                {
                    log.Error("Received invalid XML structure for KeyValueList object.");
                    log.Debug("{0}", exc);
                }

                return list;
            }

            // Also matches types derived from List<string>; each non-empty line becomes one entry,
            // matching the textarea that the debug form shows.
            if (typeof(List<string>).IsAssignableFrom(type))
            {
                List<string> list = new List<string>();

                using (var reader = new StringReader(value))
                {
                    string line;

                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Length > 0)
                        {
                            list.Add(line);
                        }
                    }
                }

                return list;
            }

            // Converts with the invariant culture, so "1.5" parses as one and a half for double
            // whatever the server's locale; types that Convert cannot handle throw.
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Works out Content-Length before writing: each packet's text is counted in
        /// Encoding.Default bytes, and for more than one packet the newlines between them and the
        /// wrapper tag lines are added. Example with 3 packets and "\r\n": 2×2 for separators, 15+2
        /// for the opening tag and 16+2 for the closing tag. One packet is sent with no wrapper,
        /// and zero packets give an empty body with length 0.
        /// </summary>
        public void WritePackets(ServerConnection connection, IList<Packet> packets)
        {
            int size = 0;
            var texts = new List<string>(packets.Count);

            for (int i = 0; i < packets.Count; i++)
            {
                if (packets[i] is ErrorResponse)
                {
                    // Exception text is escaped only for < and >, so it cannot close the Exception
                    // element; the string ends with its own "\r\n", which the byte count includes.
                    texts.Add(string.Format(CultureInfo.InvariantCulture, "<ErrorResponse><Exception>{0}</Exception></ErrorResponse>\r\n", ((ErrorResponse)packets[i]).Exception.ToString().Replace("<", "&lt;").Replace(">", "&gt;")));
                }
                else
                {
                    texts.Add(packets[i].ToXml());
                }

                size += Encoding.Default.GetByteCount(texts[i]);
            }

            if (packets.Count > 1)
            {
                size += Environment.NewLine.Length * (packets.Count - 1);
                size += "<ArrayOfPacket>".Length + Environment.NewLine.Length;
                size += "</ArrayOfPacket>".Length + Environment.NewLine.Length;
            }

            // The extra 256 characters are only initial capacity for the status and header lines.
            var response = new StringWriter(new StringBuilder(size + 256), CultureInfo.InvariantCulture);
            WriteStatus(HttpStatus.OK, response);
            response.WriteLine("Server: {0}", configuration.ServerName);
            response.WriteLine("Content-Type: text/xml");
            response.WriteLine("Content-Length: {0}", size);
            response.WriteLine();

            var multiple = texts.Count > 1;

            if (multiple)
            {
                response.WriteLine("<ArrayOfPacket>");
            }

            for (int i = 0; i < texts.Count; i++)
            {
                response.Write(texts[i]);

                // No newline follows the last packet, so the closing tag is written right after
                // it, which matches the count above.
                if (i != texts.Count - 1)
                {
                    response.WriteLine();
                }
            }

            if (multiple)
            {
                response.WriteLine("</ArrayOfPacket>");
            }

            var bytes = Encoding.Default.GetBytes(response.ToString());
            connection.Client.Send(bytes);
        }

        /// <summary>
        /// Splits the enum name before each capital letter, e.g. NotFound → "Not Found"; OK is
        /// skipped so it does not become "O K".
        /// </summary>
        public static string GetStatusText(HttpStatus status)
        {
            string text = status.ToString();

            if (status != HttpStatus.OK)
            {
                for (int i = 1; i < text.Length; i++)
                {
                    if (char.IsUpper(text, i))
                    {
                        text = text.Substring(0, i) + " " + text.Substring(i);
                        // Skips past the inserted space and, with the loop increment, past the
                        // capital just handled.
                        i++;
                    }
                }
            }

            return text;
        }

        public static void WriteStatus(HttpStatus status, TextWriter response)
        {
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }

            response.WriteLine("HTTP/1.1 {0} {1}", (int)status, GetStatusText(status));
        }

        /// <summary>
        /// Opens the html, body, content div and span elements that WriteFooter closes, so the two
        /// must be called in pairs around the page body.
        /// </summary>
        public void WriteHeader(string title, string initialText, TextWriter response)
        {
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }

            response.WriteLine("<html>");
            response.WriteLine("<head>");

            if (styleSheet != null)
            {
                styleSheet.Write(response);
            }

            if (title == null)
            {
                // With a null title the product name goes into <title>, but the heading below
                // formats the still-null title as empty text.
                response.WriteLine("<title>{0}</title>", configuration.ProductName);
            }
            else
            {
                // Only the title is escaped; initialText is written as given.
                title = title.Replace("<", "&lt;").Replace(">", "&gt;");
                response.WriteLine("<title>{0}</title>", title);
            }

            response.WriteLine("</head>");
            response.WriteLine("<body>");
            response.WriteLine("  <div id=\"content\">");
            response.WriteLine("    <p class=\"heading1\">{0}</p><br>", title);
            response.WriteLine("    <span>");

            if (initialText != null)
            {
                response.WriteLine("      <p class=\"intro\">{0}</p>", initialText);
            }
        }

        public void WriteFooter(TextWriter response)
        {
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }

            response.WriteLine("    </span>");
            response.WriteLine("  </div>");

            if (configuration.CopyrightText != null)
            {
                response.WriteLine("  <br><br><br>");
                response.WriteLine("  <div class=\"copy\">{0}</div>", configuration.CopyrightText);
            }

            response.WriteLine("</body>");
            response.WriteLine("</html>");
        }

        /// <summary>
        /// The page body is built in a separate writer first, so Content-Length can be its
        /// Encoding.Default byte count before the headers are written.
        /// </summary>
        public void WriteIndex(TextWriter response)
        {
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }
            
            var html = new StringWriter(CultureInfo.InvariantCulture);
            string currentAssemblyName = null;

            WriteHeader(configuration.ProductName, configuration.IndexText, html);
            html.WriteLine("      <ul>");

            foreach (var packetType in allPacketTypes)
            {
                // An assembly heading is written whenever the name differs from the previous
                // entry, so grouping depends on the order of allPacketTypes.
                if (currentAssemblyName != packetType.AssemblyName)
                {
                    currentAssemblyName = packetType.AssemblyName;
                    html.WriteLine("\t<h2>{0}</h2>", currentAssemblyName);
                }

                html.WriteLine("\t<li>");
                // Links use the lower-cased tag with mode=debug; ProcessGetOrPost matches tags
                // ignoring case and then shows the test form.
                html.WriteLine("\t  <a href=\"{0}?mode=debug\">{1}</a>", packetType.TagName.ToLowerInvariant(), packetType.TagName);
                
                if (packetType.RequiresAuthentication)
                {
                    html.WriteLine("\t  *");
                }

                if (!String.IsNullOrEmpty(packetType.Description))
                {
                    html.WriteLine("\t  <p>{0}</p>", packetType.Description);
                }

                html.WriteLine("\t</li>");
                html.WriteLine("\t<p></p>");
            }

            html.WriteLine("      </ul>");
            html.WriteLine("      <p class=\"intro\">* Requires authentication</p>");

            WriteFooter(html);

            var text = html.ToString();
            html.Dispose();

            WriteStatus(HttpStatus.OK, response);
            response.WriteLine("Server: {0}", configuration.ServerName);
            response.WriteLine("Content-Type: text/html");
            response.WriteLine("Content-Length: {0}", Encoding.Default.GetByteCount(text));
            response.WriteLine();
            response.Write(text);
        }

        /// <summary>
        /// Uses the same build-then-measure pattern as WriteIndex, with the status code and its
        /// spaced text as the page content.
        /// </summary>
        public void WriteError(HttpStatus status, TextWriter response)
        {
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }
            
            var html = new StringWriter(CultureInfo.InvariantCulture);

            WriteHeader(configuration.ProductName, null, html);
            html.WriteLine("<h2>{0} - {1}</h2>", ((int)status), GetStatusText(status));
            WriteFooter(html);

            var text = html.ToString();
            html.Dispose();

            WriteStatus(status, response);
            response.WriteLine("Server: {0}", configuration.ServerName);
            response.WriteLine("Content-Type: text/html");
            response.WriteLine("Content-Length: {0}", Encoding.Default.GetByteCount(text));
            response.WriteLine();
            response.Write(text);
        }

        /// <summary>
        /// Builds a form that POSTs to the packet's own path in a new window, with one input row
        /// per member found by WriteDebugFields, and optionally an example request built from the
        /// same field list.
        /// </summary>
        public void WriteDebugForm(PacketRegistration packetType, TextWriter response)
        {
            var html = new StringWriter(CultureInfo.InvariantCulture);
            var baseUrl = packetType.TagName.ToLowerInvariant();

            WriteHeader(configuration.ProductName, configuration.PageText, html);

            html.WriteLine("\t<h2>{0}</h2>", packetType.TagName);
            html.WriteLine("\t<p class=\"intro\"></p>");
            
            if ( !string.IsNullOrEmpty( packetType.Description ) )
            {
                html.WriteLine("\t<p>{0}</p>", packetType.Description);
                html.WriteLine("<p class=\"intro\"></p>");
            }

            if (configuration.TestHeaderText != null)
            {
                html.WriteLine("\t<h3>{0}</h3>", configuration.TestHeaderText);
            }

            if (configuration.TestText != null)
            {
                html.WriteLine("\t<p>{0}</p>", configuration.TestText);
            }

            html.WriteLine("\t<form target=\"_blank\" action=\"/{0}\" method=\"POST\">", baseUrl);
            html.WriteLine("\t  <table cellspacing=\"0\" cellpadding=\"4\" frame=\"box\" bordercolor=\"#dcdcdc\" rules=\"none\" style=\"border-collapse: collapse;\">");
            html.WriteLine("\t    <tr>");
            html.WriteLine("\t      <td class=\"header\" style=\"border-right: 2px solid white;\">Parameter</td>");
            html.WriteLine("\t      <td class=\"header\" style=\"border-right: 2px solid white;\">Value</td>");
            html.WriteLine("\t      <td class=\"header\">Data type</td>");
            html.WriteLine("\t    </tr>");

            // A fresh instance supplies the default values shown in the inputs.
            var packet = (Packet)packetType.PacketType.GetConstructor(new Type[0]).Invoke(new object[0]);
            var fields = WriteDebugFields("", packet, packetType.PacketType, html);

            html.WriteLine("\t    <tr>");
            html.WriteLine("\t      <td></td>");
            html.WriteLine("\t      <td align=\"right\"><input type=\"submit\" value=\"Invoke\" class=\"button\"></td>");
            html.WriteLine("\t    </tr>");
            html.WriteLine("\t  </table>");
            html.WriteLine("\t</form>");
            // Closes the span opened by WriteHeader so the example can sit outside it; the span is
            // reopened below so WriteFooter's closing tag still matches.
            html.WriteLine("      </span>");

            if (configuration.ExampleHeaderText != null)
            {
                html.WriteLine("      <h3>{0}</h3>", configuration.ExampleHeaderText);
            }

            if (configuration.ExampleText != null)
            {
                html.WriteLine("      <p>{0}</p>", configuration.ExampleText);
            }

            if (configuration.ExampleText != null || configuration.ExampleHeaderText != null)
            {
                html.WriteLine("      <pre>POST /{0} HTTP/1.1", baseUrl);
                html.WriteLine("Host: 127.0.0.1");
                html.WriteLine("Content-Type: application/x-www-form-urlencoded");
                html.WriteLine("Content-Length: <font class=\"value\">length</font>");
                html.WriteLine();

                bool several = false;

                // Nested members arrive flattened with dotted names, so the example lists them as
                // "Member.Field=type", the same form ProcessPacket reads.
                foreach (var field in fields)
                {
                    if (several)
                    {
                        html.Write("&");
                    }

                    several = true;
                    html.Write("{0}=<font class=\"value\">{1}</font>", field.XmlName, field.Type.Name);
                }

                html.WriteLine("</pre>");
            }

            html.WriteLine("      <span>");
            WriteFooter(html);

            var text = html.ToString();

            WriteStatus(HttpStatus.OK, response);
            response.WriteLine("Server: {0}", configuration.ServerName);
            response.WriteLine("Content-Type: text/html");
            response.WriteLine("Content-Length: {0}", Encoding.Default.GetByteCount(text));
            response.WriteLine();
            response.Write(text);
        }
        
        /// <summary>
        /// Recurses up the base types first, stopping at Packet or object, so inherited members
        /// come first in both the rows and the returned list. Each level takes only its own
        /// readable and writable public properties and its public fields, skipping those marked
        /// XmlIgnore. With a null html nothing is written, and nested members are not expanded.
        /// </summary>
        internal List<HttpFormField> WriteDebugFields(string prefix, object packet, Type packetType, TextWriter html)
        {
            var fields = new List<HttpFormField>();
            var allFields = packetType == typeof(Packet) || packetType == typeof(object) ? new List<HttpFormField>() : WriteDebugFields(prefix, packet, packetType.BaseType, html);

            var properties = packetType.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);

            foreach (var property in properties)
            {
                if (property.CanRead && property.CanWrite)
                {
                    var field = new HttpFormField(property, packet);

                    if (!field.XmlIgnore)
                    {
                        fields.Add(field);
                    }
                }
            }

            var memberFields = packetType.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);

            foreach (var fieldinfo in memberFields)
            {
                var field = new HttpFormField(fieldinfo, packet);

                if (!field.XmlIgnore)
                {
                    fields.Add(field);
                }
            }

            if (html != null)
            {
                for (int i = 0; i < fields.Count; i++)
                {
                    var field = fields[i];
                    var type = field.Type;

                    // An array is shown by its element type, and the value is entered as a
                    // ';'-separated list, which ConvertType splits.
                    if (type.IsArray)
                    {
                        type = type.GetElementType();
                    }

                    html.WriteLine("\t    <tr>");
                    html.WriteLine("\t      <td class=\"reqtext\">{0}:</td>", field.XmlName);

                    // Value types whose base is ValueType, which excludes enums because their base
                    // is Enum, and strings get a text box; any name containing "Password" gets a
                    // password box.
                    if (type.BaseType == typeof(ValueType) || type == typeof(string))
                    {
                        var inputType = field.XmlName.IndexOf("Password") >= 0 ? "password" : "text";
                        html.WriteLine("\t      <td><input class=\"input\" type=\"{3}\" size=\"50\" name=\"{2}{0}\" value=\"{1}\"></td>", field.XmlName, field.XmlValue, prefix, inputType);
                    }
                    else if (type.BaseType == typeof(Enum))
                    {
                        html.WriteLine("\t      <td><select class=\"input\" name=\"{1}{0}\" size=\"1\">", field.XmlName, prefix);

                        foreach (var name in Enum.GetNames(type))
                        {
                            // An option is preselected when its name equals the member's current
                            // value as text.
                            html.WriteLine("\t        <option{1}>{0}</option>", name, name.Equals(field.XmlValue?.ToString()) ? " selected" : "");
                        }

                        html.WriteLine("\t      </select></td>");
                    }
                    else if (type == typeof(KeyValueList))
                    {
                        // Pre-filled with a sample XML list of two entries, not with the member's
                        // current value.
                        html.Write("\t      <td><textarea class=\"input\" name=\"{1}{0}\" cols=\"80\" rows=\"8\">", field.XmlName, prefix);

                        var list = new KeyValueList();
                        list["Text"] = "Text";
                        list["Number"] = 5;

                        using (var writer = new StringWriter())
                        using (var xml = new XmlTextWriter(writer))
                        {
                            xml.Formatting = Formatting.Indented;
                            xml.WriteStartElement("KeyValueList");
                            list.WriteXml(xml);
                            xml.WriteEndElement();

                            html.WriteLine( "{0}</textarea>", writer );
                        }
                    }
                    else if ( typeof( IList<string> ).IsAssignableFrom( type ) )
                    {
                        html.WriteLine( "\t      <td><textarea class=\"input\" name=\"{1}{0}\" cols=\"80\" rows=\"8\"></textarea>", field.XmlName, prefix );
                    }
                    else
                    {
                        html.WriteLine("\t      <td>");
                        html.WriteLine("<!-- BEGIN embedded form containing members of type {0} -->", type.FullName);
                        html.WriteLine("\t  <table cellspacing=\"0\" cellpadding=\"4\" frame=\"box\" bordercolor=\"#dcdcdc\" rules=\"none\" style=\"border-collapse: collapse;\">");
                        html.WriteLine("\t    <tr>");
                        html.WriteLine("\t      <td class=\"header\" style=\"border-right: 2px solid white;\">Parameter</td>");
                        html.WriteLine("\t      <td class=\"header\" style=\"border-right: 2px solid white;\">Value</td>");
                        html.WriteLine("\t      <td class=\"header\">Type</td>");
                        html.WriteLine("\t    </tr>");

                        // Other types are rendered as a nested table of their own members, using a
                        // parameterless constructor to get defaults; a type without one makes this
                        // fail.
                        var memberPacket = type.GetConstructor(new Type[0]).Invoke(new object[0]);
                        var memberFieldList = WriteDebugFields(field.XmlName + ".", memberPacket, type, html);

                        // The complex field is replaced by its members: with [A, B, C] and B
                        // holding x and y, the list becomes [A, B.x, B.y, C], and i-- followed by
                        // the loop increment moves i to C, so the inserted entries are not
                        // expanded again.
                        fields.RemoveAt(i);

                        foreach (var memberField in memberFieldList)
                        {
                            memberField.XmlName = field.XmlName + "." + memberField.XmlName;
                            fields.Insert(i++, memberField);
                        }

                        i--;

                        html.WriteLine("\t  </table>");
                        html.WriteLine("<!-- END embedded form containing members of type {0} -->", field.Type.FullName);
                        html.WriteLine("\t      </td>");
                    }

                    // type is the element type here, and "[]" is added from the original field
                    // type for arrays.
                    html.WriteLine("\t      <td>{0}{1}</td>", type.Name, field.Type.IsArray ? "[]" : "");
                    html.WriteLine("\t    </tr>");
                }
            }

            // Base-type fields come first, followed by this type's own fields.
            allFields.AddRange(fields);
            return allFields;
        }
    }
}
