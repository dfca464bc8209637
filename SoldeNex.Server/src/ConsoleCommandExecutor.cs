/*
 * Keeps a process-wide, case-insensitive table of console commands and runs command lines against
 * it. Execute splits the line into words and handles "help" itself before any lookup. Otherwise it
 * looks up the command named by the first word and passes the rest as arguments. Every result and
 * error goes to the caller's log. The table is guarded by a lock on the dictionary; lookups and
 * the help listing take one entry or a copy under that lock, so commands run outside it. The
 * static constructor registers the shared show command before anything else uses the class.
 */
using System;
using System.Collections.Generic;
using SoldeNex.Net.Core;
using SoldeNex.Net.Core.Log;
using SoldeNex.Server.RequestProcessing;

namespace SoldeNex.Server
{
  ///-------------------------------------------------------------------------
  /// <summary>
  ///   Registry and dispatcher of the console commands. The built-in "help" lists the commands,
  ///   "show" is always registered.
  /// </summary>
  public static class ConsoleCommandExecutor
  {

    #region Constants

    private const String HelpCommandName = "help";

    #endregion


    #region Constructor

    static ConsoleCommandExecutor()
    {
      Register(showCommand);
    }

    #endregion


    #region Methods

    /// <summary>
    /// A command registered again under the same name replaces the earlier one.
    /// </summary>
    public static void Register(IConsoleCommand command)
    {
      if (command == null)
      {
        throw new ArgumentNullException("command");
      }

      lock (commands)
      {
        // The indexer assignment, unlike Add, overwrites a duplicate instead of throwing; names
        // that differ only in case count as the same name.
        commands[command.Name] = command;
      }
    }

    /// <summary>
    /// Splits the line at blanks (quotes respected) and runs the command named by the first word
    /// with the remaining words. Output and errors go to the given log.
    /// </summary>
    public static void Execute(String commandLine, ServerSession session, ILog log)
    {
      if (log == null)
      {
        throw new ArgumentNullException("log");
      }

      List<String> words = new List<String>();
      // Empty words are dropped, so blanks in a row never become empty arguments, and a null line
      // runs nothing.
      foreach (String word in StringHelper.Split(commandLine ?? "", ' '))
      {
        if (word.Length > 0)
        {
          words.Add(word);
        }
      }
      if (words.Count == 0)
      {
        return;
      }

      String name = words[0];
      String[] args = words.GetRange(1, words.Count - 1).ToArray();

      // "help" is handled here and never looked up in the table, so a registered command with that
      // name would not be reached.
      if (String.Equals(name, HelpCommandName, StringComparison.OrdinalIgnoreCase))
      {
        ShowHelp(args, log);
        return;
      }

      IConsoleCommand command = Find(name);
      if (command == null)
      {
        log.Error("Unknown command '{0}'. Type 'help' for a list of commands.", name);
        return;
      }

      command.Execute(args, session, log);
    }

    private static IConsoleCommand Find(String name)
    {
      lock (commands)
      {
        IConsoleCommand command;
        return commands.TryGetValue(name, out command) ? command : null;
      }
    }

    private static void ShowHelp(String[] args, ILog log)
    {
      if (args.Length > 0)
      {
        IConsoleCommand command = Find(args[0]);
        if (command == null)
        {
          log.Error("Unknown command '{0}'.", args[0]);
        }
        else
        {
          log.Info(command.LongHelpText);
        }
        return;
      }

      List<IConsoleCommand> list;
      lock (commands)
      {
        list = new List<IConsoleCommand>(commands.Values);
      }
      list.Sort(delegate(IConsoleCommand a, IConsoleCommand b) { return String.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase); });

      // "help" is not in the table, so its own line is written first, ahead of the sorted entries;
      // {0,-10} pads each name to ten characters.
      log.Info("{0,-10} {1}", HelpCommandName, "Lists the commands, or explains one: help <command>");
      foreach (IConsoleCommand command in list)
      {
        log.Info("{0,-10} {1}", command.Name, command.ShortHelpText);
      }
    }

    #endregion


    #region Properties

    public static IShowCommand ShowCommand
    {
      get { return showCommand; }
    }

    #endregion


    #region Fields

    private static readonly Dictionary<String, IConsoleCommand> commands = new Dictionary<String, IConsoleCommand>(StringComparer.OrdinalIgnoreCase);
    private static readonly ShowCommand showCommand = new ShowCommand();

    #endregion

  }
}
