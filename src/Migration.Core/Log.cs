/*
 * Writes each message as one line to Console.Out, which callers can redirect.
 */
namespace Migration.Core;

public static class Log
{
    public static void Info(string message) => Console.WriteLine(message);
}
