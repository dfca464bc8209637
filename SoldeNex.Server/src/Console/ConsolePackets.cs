using System;
using System.Xml.Serialization;
using SoldeNex.Net.Core.Packets;

namespace SoldeNex.Net.Console
{
  /// <summary>
  /// A command line sent by a remote console; answered by a <see cref="ConsoleCommandResponse"/>.
  /// </summary>
  [Serializable]
  [XmlRoot("ConsoleCommandRequest")]
  public class ConsoleCommandRequest : Request
  {
    public ConsoleCommandRequest()
    {
    }

    public ConsoleCommandRequest(string command)
    {
      Command = command;
    }

    public string Command { get; set; }
  }

  /// <summary>
  /// The text a console command wrote.
  /// </summary>
  [Serializable]
  [XmlRoot("ConsoleCommandResponse")]
  public class ConsoleCommandResponse : Response
  {
    public string Output { get; set; }
  }

  /// <summary>
  /// Asks for the remote log lines from line FromLine onward.
  /// </summary>
  [Serializable]
  [XmlRoot("ConsoleLogRequest")]
  public class ConsoleLogRequest : Request
  {
    public ConsoleLogRequest()
    {
    }

    public ConsoleLogRequest(int fromLine)
    {
      FromLine = fromLine;
    }

    [XmlAttribute]
    public int FromLine { get; set; }
  }

  /// <summary>
  /// Remote log lines; NextLine is the FromLine of the next request.
  /// </summary>
  [Serializable]
  [XmlRoot("ConsoleLogResponse")]
  public class ConsoleLogResponse : Response
  {
    [XmlAttribute]
    public int NextLine { get; set; }

    [XmlElement("Line")]
    public string[] Lines { get; set; }
  }
}
