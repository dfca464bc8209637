/*
 * Reads command-line switches that start with '/' or '-' and sets one request flag from the first
 * recognised switch letter, ignoring case.
 */
using System;
using System.Collections.Generic;

namespace SoldeNex.Server
{
  public class ServerArgsParser
  {

    #region Constructor

    public ServerArgsParser(System.Collections.Generic.IEnumerable<string> args)
    {
      foreach (string arg in args)
      {
        if (IsValidArgument(arg))
        {
          // Only the second character counts, so "-run" and "/R" both request a console run; 'c'
          // and 's' both mean setup, and other letters are skipped.
          switch (char.ToLowerInvariant(arg[1]))
          {
            case 'c':
            case 's':
              SetupRequested = true;
              break;
            case 'r':
              ConsoleRunRequested = true;
              break;
            case 'd':
              DirectRunRequested = true;
              break;
          }

          // Parsing stops at the first recognised switch, so "-d -s" sets only DirectRunRequested.
          if (SetupRequested || ConsoleRunRequested || DirectRunRequested)
          {
            break;
          }
        }
      }
    }

    #endregion


    #region Methods

    private static bool IsValidArgument(string argument)
    {
      return argument.Length >= 2 && (argument[0] == '/' || argument[0] == '-');
    }

    #endregion


    #region Properties

    public bool SetupRequested
    {
      get;
      private set;
    }
    public bool RunRequested
    {
      get { return ConsoleRunRequested || DirectRunRequested; }
    }
    public bool ConsoleRunRequested
    {
      get;
      private set;
    }
    public bool DirectRunRequested
    {
      get;
      private set;
    }

    #endregion

  }
}
